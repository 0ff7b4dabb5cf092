/*
 * Turns product additional info values into display strings. Reserved values come as decimal or
 * int, so GetValueForReserved has two overloads, and GetValueForDate takes a nullable date.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Configurations.ProductAdditionalInfo.IAdditionalInfoFormater"/>
	/// </summary>
	public interface IAdditionalInfoFormater
	{
        string GetValueForReserved(decimal value);

        string GetValueForQuantity(decimal value);

        string GetValueForPrice(decimal value);

        string GetValueForReserved(int value);

        string GetValueForDate(DateTime? date);
    }
}
