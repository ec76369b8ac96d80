/*
 * Wraps a linked account contact as a selectable profile row, handing its contact id and name to
 * the base model and keeping the contact for the later switch.
 */
using Framework.Business.Parent.Entities.Environment;

namespace BrabeBex.Presentation
{
    public class SwitchAccountProfileModel: SelectProfilePresentationModel
    {
        public SelectAccountContactModel SelectAccountContactModel { get; }

        public SwitchAccountProfileModel(SelectAccountContactModel selectAccountContactModel) : base(selectAccountContactModel.ContactId, selectAccountContactModel.ContactName)
        {
            SelectAccountContactModel = selectAccountContactModel;
        }
    }
}
