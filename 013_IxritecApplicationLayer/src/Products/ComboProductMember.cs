/*
 * Wraps a business-layer combo product member for the application layer. It reads the quantity
 * straight from the wrapped member and builds the unit package on the custom task scheduler, so
 * callers await GetUnitAsync to get it.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Products
{
    public class ComboProductMember : Product
    {
		private Ixritec.BusinessLayer.Products.ComboProductMember _comboProductMember;
		
		public ComboProductMember(Ixritec.BusinessLayer.Products.ComboProductMember comboProductMember) : base(comboProductMember)
		{
			_comboProductMember = comboProductMember;
		}
		
		public decimal Quantity 
		{ 
			get 
			{ 
				return _comboProductMember.Quantity; 
			}
		}
		
		public async Task<ProductPackage> GetUnitAsync()
		{
			ProductPackage productPackage = null;
			
			await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
			{
				// A member without a unit yields null, not an empty package.
				productPackage = _comboProductMember.Unit != null ? new ProductPackage(_comboProductMember.Unit) : null;
			});

			return productPackage;
		}
	}
}
