/*
 * Chooses the display template for each listing item: items without a quiz model use the homework
 * template, and all others use the quiz template.
 */
using BrabeBex.Models;
using Xamarin.Forms;

namespace BrabeBex.Presentation.DashBoardPages
{
    public class HomeworkQuizTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HomeworkTemplate { get; set; }
        public DataTemplate QuizTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Each bound item must be a HomeworkListingModel, or this cast throws.
            var itemModel = (HomeworkListingModel)item;
            return itemModel.QuizModel == null ? HomeworkTemplate : QuizTemplate;
        }
    }
}
