/*
 * Holds one editable customer value together with its baseline, the caller's permission and the
 * linked business-layer modification. Every write goes through Value, which blocks denied fields
 * and stores empty strings as null. When an existing customer is being edited, IsChanged compares
 * the value with the baseline; otherwise it treats any non-empty value as a change. Save moves the
 * current value into the baseline, and RevertChanges copies the baseline back.
 */
using System;
using Ixritec.ApplicationLayer.Users;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationProperty<T>
	{
		T _originalValue;
		readonly bool _isEditingCustomer;
		readonly SecurityPermissionAccessLevel _permission;
		BlCustomers.CustomerModification _customerModification;

		T _newValue;

		internal CustomerModificationProperty(T value, SecurityPermissionAccessLevel permission, BlCustomers.CustomerModification customerModification, bool isEditingCustomer)
		{
			// Goes through the setter before the permission is assigned, so a denied field still
			// takes its initial value, and an empty string is stored as null.
			Value = value;
			_permission = permission;
			_customerModification = customerModification;
			// The baseline keeps the raw argument, so an empty string stays empty here while Value
			// holds null; IsChanged normalizes both before comparing them.
			_originalValue = value;
			_isEditingCustomer = isEditingCustomer;
		}

		public T Value
		{
			get => _newValue;
			set
			{
				// Denied permission forbids every set after the constructor's initial value.
				if (Permission == SecurityPermissionAccessLevel.Deny)
				{
					throw new InvalidOperationException("Unable set property without permission");
				}

				if (typeof(T) == typeof(string))
				{
					var tempValue = value as string;

					if (string.IsNullOrEmpty(tempValue))
					{
						_newValue = default(T);
						return;
					}

					_newValue = value;
				}
				else
				{
					_newValue = value;
				}
			}
		}

		public SecurityPermissionAccessLevel Permission { get { return _permission; } }

		public bool IsChanged
		{
			get
			{
				if (_isEditingCustomer)
				{
					if (typeof(T) == typeof(string))
					{
						// Example: a baseline of "" and a Value of null both become null, so the
						// field counts as unchanged.
						string newValue = string.IsNullOrEmpty(Value as string) ? null : Value as string;
						string originalValue = string.IsNullOrEmpty(_originalValue as string) ? null : _originalValue as string;

						return originalValue != newValue;
					}
					else
					{
						return !object.Equals(_originalValue, Value);
					}
				}
				else
				{
					if (typeof(T) == typeof(string))
					{
						return (string.IsNullOrEmpty(Value as string) ? null : Value as string) != null;
					}
					else
					{
						return Value != null;
					}
				}
			}
		}

		internal BlCustomers.CustomerModification CustomerModification => _customerModification;

		internal void Save(BlCustomers.CustomerModification customerModification)
		{
			// After this, IsChanged is false in edit mode until Value is set again.
			_originalValue = _newValue;
			_customerModification = customerModification;
		}

		internal void RevertChanges()
		{
			// Skipped for denied fields because the setter would throw.
			if (Permission != SecurityPermissionAccessLevel.Deny)
			{
				Value = _originalValue;
			}
		}
	}
}
