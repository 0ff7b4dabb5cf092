/*
 * Saves product fields edited through grouped field presenters. SaveAsync runs on the custom task
 * scheduler: it calls Save on every field that is not read-only, then persists the product's
 * general info on behalf of the session's current user. The groups are kept here as well as in the
 * base presenter so that SaveAsync can walk them.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Products
{
    public class EditableProductFieldsPresenter : Core.Fields.EditableFieldsPresenter
    {
		private readonly Core.Presenters.CollectionPresenter<Core.Fields.FieldGroup> _groups;
		private readonly ProductSTData _productSTData;

		internal EditableProductFieldsPresenter(CollectionPresenter<FieldGroup> groups, ProductSTData productSTData) : base(groups)
		{
			_groups = groups;
			_productSTData = productSTData;
		}

		public override async Task SaveAsync()
		{
			await CustomTaskScheduler.Schedule(() =>
			{
				foreach(FieldGroup group in _groups)
				{
					foreach(FieldBase fieldBase in group.Fields)
					{
						if(!fieldBase.IsReadOnly)
						{
							// The cast assumes every field that is not read-only is an
							// EditableFieldBase; a field of any other type throws
							// InvalidCastException.
							EditableFieldBase editableFieldBase = (EditableFieldBase)fieldBase;
							editableFieldBase.Save();
						}
					}
				}
				// Runs once, after all the field saves, inside the same scheduled action.
				_productSTData.BlProductSTData.SaveGenInfo(ApplicationSessionContext.Instance.CurrentUser.BlUser);
			});
		}
	}
}
