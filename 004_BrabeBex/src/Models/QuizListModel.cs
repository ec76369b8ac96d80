/*
 * Shapes a quiz response in which the Table property lists quizzes and Table2 lists resource
 * files, each resource carrying the QuizID it belongs to.
 */
using System.Collections.Generic;

namespace BrabeBex.Models
{
    public class QuizListModel
    {
        public List<QuizModel> Table { get; set; }

        public List<QuizResourceModel> Table2 { get; set; }
    }

    public class QuizResourceModel
    {
        //Quizzes required information
        public int QuizID { get; set; }
        public int QuizResourceID { get; set; }
        public string ResourceFileName { get; set; }
        public string SchoolName { get; set; }
    }
}
