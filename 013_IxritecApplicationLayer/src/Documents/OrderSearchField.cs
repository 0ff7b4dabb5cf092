/*
 * Wraps an application-layer order search field name and translates it, on each read of
 * BlOrderSearchField, into the matching business-layer search field, so a search chosen here can
 * be handed to the business layer through one property.
 */
using System.IO;
using Ixritec.ApplicationLayer.Core.Fields;
using BusinessOrderSearchField = Ixritec.BusinessLayer.Documents.Orders.OrderSearchField;

namespace Ixritec.ApplicationLayer.Documents
{
	public class OrderSearchField : SearchField<Orders.OrderSearchFieldName>
	{
		internal OrderSearchField(Orders.OrderSearchFieldName name)
		{
			Name = name;
		}
		
		internal BusinessOrderSearchField BlOrderSearchField
		{
			get
			{
				BusinessOrderSearchField orderSearchField;
				switch (Name)
				{
					case Orders.OrderSearchFieldName.Id:
						orderSearchField = BusinessOrderSearchField.Id;
						break;
					case Orders.OrderSearchFieldName.PONumber:
						orderSearchField = BusinessOrderSearchField.PONumber;
						break;
					case Orders.OrderSearchFieldName.WholesalerName:
						orderSearchField = BusinessOrderSearchField.WholesalerName;
						break;
					case Orders.OrderSearchFieldName.OrderedProductId:
						orderSearchField = BusinessOrderSearchField.OrderedProductId;
						break;
					case Orders.OrderSearchFieldName.OrderedProductName:
						orderSearchField = BusinessOrderSearchField.OrderProductName;
						break;
					default:
						// Any name without a case above ends here, so each new
						// OrderSearchFieldName value needs its own mapping, or reading the
						// property throws.
						throw new InvalidDataException();
				}
				return orderSearchField;
			}
		}
	}
}
