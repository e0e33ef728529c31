/*
 * A content control that shows one segment whose look comes from SegmentTemplate and whose data
 * comes from SegmentContent. When the control template is applied, it finds a SegmentedButtonView
 * part named PART_Segment, sets that part's DataContext to SegmentContent and fills its Content
 * with a fresh copy loaded from SegmentTemplate. Later SegmentContent changes reach the part
 * through OnPropertyUpdated, which swaps only the DataContext and keeps the loaded visuals. The
 * CLR setter of SegmentContent keeps IsSeveralServiceButton in step with the value it stores.
 */
using System.Windows;
using Dispatcher.Controls.Base;
using Garvifen.BusinessObjects.Service;
using System.Windows.Controls;

namespace Dispatcher.Controls.Buttons.Composite
{
	/// <summary>
	/// Сегментированная кнопка (где выделенным является только один кусок, но содержимое которого меняется)
	/// </summary>
	public class SegmentedButton : BaseContentControl
	{
		/// <summary>
		/// Null until OnApplyTemplate finds PART_Segment, and stays null if the template has no
		/// such part or the part is not a SegmentedButtonView.
		/// </summary>
		private SegmentedButtonView segmentView;

		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register("IsSelected", typeof(bool), typeof(SegmentedButton),
			new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty SegmentTemplateProperty =
			DependencyProperty.Register("SegmentTemplate", typeof(DataTemplate), typeof(SegmentedButton),
				new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty SegmentContentProperty =
			DependencyProperty.Register("SegmentContent", typeof(object), typeof(SegmentedButton),
				new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty IsSeveralServiceButtonProperty =
			DependencyProperty.Register("IsSeveralServiceButton", typeof(bool), typeof(SegmentedButton),
				new PropertyMetadata(false));

		public static readonly DependencyProperty IsInvertedProperty =
			DependencyProperty.Register("IsInverted", typeof(bool), typeof(SegmentedButton),
				new PropertyMetadata(false));

		public static readonly DependencyProperty TextAlignmentProperty =
			DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(SegmentedButton),
				new PropertyMetadata(TextAlignment.Left, PropertyChangedCallback));

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public DataTemplate SegmentTemplate
		{
			get { return (DataTemplate)GetValue(SegmentTemplateProperty); }
			set { SetValue(SegmentTemplateProperty, value); }
		}

		public object SegmentContent
		{
			get { return GetValue(SegmentContentProperty); }
			set
			{
				// Flags the button only when the new value is a ServicesGroup with GroupID -2; any
				// other value, null included, clears the flag, and the flag is set before the
				// value itself is stored.
				var servicesGroup = value as ServicesGroup;
				if (servicesGroup != null && servicesGroup.GroupID == -2)
				{
					IsSeveralServiceButton = true;
				}
				else
				{
					IsSeveralServiceButton = false;
				}
			
				SetValue(SegmentContentProperty, value);
			}
		}

		public bool IsSeveralServiceButton
		{
			get { return (bool)GetValue(IsSeveralServiceButtonProperty); }
			set { SetValue(IsSeveralServiceButtonProperty, value); }
		}

		public bool IsInverted
		{
			get { return (bool)GetValue(IsInvertedProperty); }
			set { SetValue(IsInvertedProperty, value); }
		}

		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		static SegmentedButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedButton),
				new FrameworkPropertyMetadata(typeof(SegmentedButton)));

		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (Template != null)
			{
				segmentView = Template.FindName("PART_Segment", this) as SegmentedButtonView;
			}

			UpdateSegmentView();
		}

		private void UpdateSegmentView()
		{
			// Both the part and the template are needed, otherwise the segment gets nothing;
			// LoadContent builds a new visual tree on each call, so each template application gets
			// its own copy.
			var template = SegmentTemplate;
			var view = segmentView;

			if (view != null && template != null)
			{
				view.DataContext = SegmentContent;
				view.Content = template.LoadContent();			
			}
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			// Before the template is applied segmentView is null and this is skipped;
			// UpdateSegmentView picks up the current SegmentContent at that point instead.
			if (args.Property == SegmentContentProperty && segmentView != null)
			{
				segmentView.DataContext = SegmentContent;
			}

			base.OnPropertyUpdated(args);
		}
	}
}
