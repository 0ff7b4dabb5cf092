/*
 * Abstract base for task filters that report whether they are active, clear their value, apply
 * themselves asynchronously to a collection filter builder, and notify subscribers of changes.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
	public abstract class TaskFilter
	{
		public abstract TaskFilterType Type { get; }
		public abstract bool IsActive { get; }
		internal abstract bool HasAvailableItems { get; }

		public abstract void ClearValue();
		internal abstract Task<bool> SetFilter(TaskCollectionFilterBuilder filter);

		/// <summary>
		/// The internal constructor means only types in this assembly can derive from it.
		/// </summary>
		internal TaskFilter()
		{
		}

		public event EventHandler ValueChanged;

		protected void OnValueChanged()
		{
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
