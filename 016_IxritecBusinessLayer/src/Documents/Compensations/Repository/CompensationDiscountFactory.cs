/*
 * Converts compensation discounts to and from a tab-separated description: a marker field, where a
 * leading '!' flags a manual discount, then the value. A signed value ending in '%' is a
 * percentage with its sign inverted. An unsigned value is an absolute amount.
 */
using System;
using System.Text;
using System.Globalization;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
	internal class CompensationDiscountFactory
	{
		internal CompensationDiscount GetDiscount(String discountDesc)
		{
			CompensationDiscount discount = null;
			// Null or empty input returns null without parsing.
			if (!String.IsNullOrEmpty(discountDesc))
			{
				// Input without a tab throws IndexOutOfRangeException at index 1; fields after the
				// value are ignored.
				String[] discountString = discountDesc.Split('\t');
				String manStatus = discountString[0];
				String val = discountString[1];

				// A signed value without a trailing '%' returns null; an empty value throws on
				// val[0].
				if (val[0].Equals('+') || val[0].Equals('-'))
				{
					if (val[val.Length - 1].Equals('%'))
					{
						val = val.TrimEnd(new Char[] { '%' });
						// Example: "!\t-12.5%" gives a manual percentage of 12.5, and "\t+3%"
						// gives -3.
						Decimal percentage = (-1) * Decimal.Parse(val, CultureInfo.InvariantCulture);
						discount = new CompensationDiscount(CompensationDiscountType.Percentage, percentage, manStatus.Length > 0 && manStatus[0].Equals('!'));
					}
				}
				else
				{
					Decimal absoluteValue = Decimal.Parse(val, CultureInfo.InvariantCulture);
					discount = new CompensationDiscount(CompensationDiscountType.Absolute, absoluteValue, manStatus.Length > 0 && manStatus[0].Equals('!'));
				}
			}
			return discount;
		}

		internal String GetDiscountDesc(CompensationDiscount discount)
		{
			String result = null;
			StringBuilder stringBuilder = new StringBuilder();
			if (discount.IsManual)
			{
				stringBuilder.Append("!");
			}
			stringBuilder.Append("\t");
			if (discount.ValueType.Equals(CompensationDiscountType.Percentage))
			{
				// Mirrors GetDiscount: non-negative percentages are written with '-' and negative
				// ones with '+'. The format keeps up to four decimals, so 12.5 becomes "-12.5%".
				if (discount.Value >= 0)
				{
					stringBuilder.Append(@"-");
					stringBuilder.Append(discount.Value.ToString("##0.####", CultureInfo.InvariantCulture));
				}
				else
				{
					stringBuilder.Append(@"+");
					stringBuilder.Append((-discount.Value).ToString("##0.####", CultureInfo.InvariantCulture)); 
				}
				stringBuilder.Append("%");
				result = stringBuilder.ToString();
			}
			else if (discount.ValueType.Equals(CompensationDiscountType.Absolute))
			{
				// Invariant culture matches the Decimal.Parse call in GetDiscount.
				stringBuilder.Append(discount.Value.ToString(CultureInfo.InvariantCulture));
				result = stringBuilder.ToString();
			}
			// A ValueType other than Percentage or Absolute leaves the result null.
			return result;
		}
	}
}
