/*
 * Splits a list into fixed-size pages for binding. AllItems holds every item, Items holds the
 * current page, and the Next and Previous commands move between pages, guarded by CanNext and
 * CanPrevious. Edits to AllItems are marshalled to the UI thread, where RefreshCurrentPage
 * rebuilds the page. That rebuild clamps the page to the remaining data or jumps to the page of a
 * chosen item, then asks WPF to requery command state. Dispose detaches the handlers and clears
 * both collections, and the queued refresh checks for that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Utilities;
using System.Linq;
using System.Windows.Threading;
using Utilities.ExtensionHelpers;
using Dispatcher.Controls.Annotations;

namespace Dispatcher.Controls.Primitive
{
	public class PagingItems<ItemType> : INotifyPropertyChanged, IDisposable where ItemType: class
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private readonly int ItemsOnPage;
		private int _currentPage;
		/// <summary>
		/// Page count rounds up: 25 items at 10 per page give 3 pages.
		/// </summary>
		private int _countPage => (int)Math.Ceiling(AllItems.Count() / (double)ItemsOnPage);
		private int _itemsCount;

		private int _offset;

		public ICommand NextCommand { get; private set; }
		public ICommand PreviousCommand { get; private set; }

		public Action AfterPreviousAction { get; set; }
		public Action AfterNextAction { get; set; }
		public Func<IEnumerable<ItemType>, ItemType> GetItemToScroll { get; set; }

		/// <summary>
		/// With _offset at 1, Next is allowed only while the zero-based page is below the last
		/// index: with 3 pages, from pages 0 and 1.
		/// </summary>
		public bool CanNext => _currentPage < _countPage - _offset && AllItems.Count() > ItemsOnPage;

		public bool CanPrevious => _currentPage > 0 && AllItems.Count() > ItemsOnPage;

		/// <summary>
		/// Uses the cached ItemsCount, refreshed by the constructor and RefreshCurrentPage, while
		/// CanNext and CanPrevious count AllItems directly.
		/// </summary>
		public bool ShowNavigationsButtons => ItemsCount > ItemsOnPage;

		public bool DontRefreshUnchangedPage { get; set; }

		public BindingList<ItemType> AllItems { get; private set; } = new BindingList<ItemType>();

		public ObservableCollection<ItemType> Items { get; set; } = new ObservableCollection<ItemType>();

		public PagingItems(IEnumerable<ItemType> items, int itemsOnPage)
		{
			AllItems = new BindingList<ItemType>(items.ToList());
		    ItemsOnPage = itemsOnPage;
			_offset = 1;
			NextCommand = new RelayCommand(o => { Next(); }, x => { return CanNext; });
			PreviousCommand = new RelayCommand(o => { Previous(); }, x => { return CanPrevious; });

			// Starts on page 0 with the first ItemsOnPage items; the AllItems handler is attached
			// only after this fill.
			Items.AddRange(AllItems.Take(ItemsOnPage));
			ItemsCount = AllItems.Count();

			Items.CollectionChanged += ItemsCollectionChanged;
			AllItems.ListChanged += AllItemsListChanged;
			NotifyPropertyChanged("NextCommand");
			NotifyPropertyChanged("PreviousCommand");
		}

		public int ItemsCount
		{
			get => _itemsCount;
			set
			{
				// Raises the notification only on a real change of the count.
				if (_itemsCount == value) return;
			    _itemsCount = value;
				NotifyPropertyChanged("ItemsCount");
			}
		}

		public void Dispose()
		{
			Items.CollectionChanged -= ItemsCollectionChanged;
			AllItems.ListChanged -= AllItemsListChanged;
			NextCommand = null;
			PreviousCommand = null;
			Items.Clear();
			AllItems = null;
			Items = null;
			AllItems = null;
			NotifyPropertyChanged("NextCommand");
			NotifyPropertyChanged("PreviousCommand");
		}

		public void RefreshCurrentPage()
		{
			var page = _currentPage;
			// If the page would start at or past the end of the list, step back to the last page. E.g. 20
			// items at 10 per page on page 2 go back to page 1.
			if (AllItems.Count <= _currentPage * ItemsOnPage)
			{
				page = _countPage - 1 < 0 ? 0 : _countPage - 1;
			}

		    // A chosen item overrides the clamp above: at 10 per page, an item at index 23 puts
		    // the view on page 2.
		    var item = GetItemToScroll?.Invoke(AllItems);
            if (item != null)
			{
				var pageOfScrollItem = AllItems.IndexOf(item) / ItemsOnPage;
				page = pageOfScrollItem < 0 ? 0 : pageOfScrollItem;
			}

			// When DontRefreshUnchangedPage is set and the page stays the same, Items and
			// ItemsCount are left as they are.
			if (DontRefreshUnchangedPage && _currentPage == page) return;

			_currentPage = page;
			Items.Clear();

			Items.AddRange(AllItems.Skip(_currentPage * ItemsOnPage).Take(ItemsOnPage));
			ItemsCount = AllItems.Count();

			// Asks WPF's CommandManager, at Send priority, to requery command state so bound
			// buttons reflect the new page position.
			Run.OnUiThread(null, CommandManager.InvalidateRequerySuggested, DispatcherPriority.Send);
		}

		public void NotifyAllItemsChanged()
		{
			NotifyPropertyChanged("AllItems");
		}

		private void Previous()
		{
			// Steps back one page but never below 0, then refills Items and runs
			// AfterPreviousAction. ItemsCount is not touched.
			_currentPage = _currentPage - 1 < 0 ? 0 : _currentPage - 1;
			Items.Clear();
			
			Items.AddRange(AllItems.Skip(_currentPage * ItemsOnPage).Take(ItemsOnPage));
			AfterPreviousAction?.Invoke();
		}

		private void Next()
		{
			_currentPage = _currentPage + 1 > _countPage ? _countPage : _currentPage + 1;
			Items.Clear();

			Items.AddRange(AllItems.Skip(_currentPage * ItemsOnPage).Take(ItemsOnPage));
			AfterNextAction?.Invoke();
		}

		private void AllItemsListChanged(object sender, ListChangedEventArgs e)
		{
			// Deferred to the UI thread at Normal priority; the null check covers a Dispose that
			// runs before the queued call executes.
			Run.OnUiThread(null, () => { if (AllItems != null && Items != null) UpdateState(); }, DispatcherPriority.Normal);
		}

		private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
		}

		private void UpdateState()
		{
			RefreshCurrentPage();
			NotifyPropertyChanged("ShowNavigationsButtons");
			NotifyAllItemsChanged();
		}

		[NotifyPropertyChangedInvocator]
		protected internal virtual void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
