/*
 * Minimal bindable object with one boolean property that raises PropertyChanging before and
 * PropertyChanged after each real change, through hand-written event accessors backed by delegate
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BranoMex.DataAbstract.Linq
{
	internal sealed class MonoBindingListTestClass : INotifyPropertyChanged, INotifyPropertyChanging
	{
		bool fChange;

		public bool Change
		{
			get { return fChange; }
			set
			{
				// Setting the value it already holds returns early, so neither event fires.
				if (fChange == value)
					return;
				raise_PropertyChanging(this, new PropertyChangingEventArgs("Change"));
				fChange = value;
				raise_PropertyChanged(this, new PropertyChangedEventArgs("Change"));
			}
		}

		PropertyChangedEventHandler fPropertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			// The accessors combine and remove handlers directly on the backing field.
			add { fPropertyChanged = Delegate.Combine(fPropertyChanged, value) as PropertyChangedEventHandler; }
			remove { fPropertyChanged = Delegate.Remove(fPropertyChanged, value) as PropertyChangedEventHandler; }
		}

		/// <summary>
		/// Invokes the handlers only when at least one is attached, forwarding the given sender as
		/// is.
		/// </summary>
		public void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (fPropertyChanged != null)
				fPropertyChanged(sender, e);
		}

		PropertyChangingEventHandler fPropertyChanging;

		public event PropertyChangingEventHandler PropertyChanging
		{
			add { fPropertyChanging = Delegate.Combine(fPropertyChanging, value) as PropertyChangingEventHandler; }
			remove { fPropertyChanging = Delegate.Remove(fPropertyChanging, value) as PropertyChangingEventHandler; }
		}

		public void raise_PropertyChanging(object sender, PropertyChangingEventArgs e)
		{
			if (fPropertyChanging != null)
				fPropertyChanging(sender, e);
		}
	}
}
