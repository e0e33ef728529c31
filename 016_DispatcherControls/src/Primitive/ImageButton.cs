/*
 * An Image that behaves like a button. On mouse down it shows PressedSource if one is set and
 * differs from the current image, and remembers the image it replaced. On mouse up it restores
 * that image and raises Pressed, but only if the press began on this control. Leaving the control
 * while the pressed image is showing restores the image and cancels the press.
 */
namespace Dispatcher.Controls.Primitive
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	/// <summary> Кнопка - картинка. </summary>
	public class ImageButton : Image
	{
		public static readonly DependencyProperty PressedSourceProperty =
			DependencyProperty.Register("PressedSource", typeof(ImageSource), typeof(ImageButton));

		public event EventHandler Pressed;

		public ImageSource PressedSource
		{
			get { return (ImageSource)GetValue(PressedSourceProperty); }
			set { SetValue(PressedSourceProperty, value); }
		}

		protected virtual void OnPressedEvent()
		{
			var handler = Pressed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// The image is swapped only when a distinct pressed image exists; savedSource keeps
			// the image to put back.
			if (PressedSource != null && !Source.Equals(PressedSource))
			{
				savedSource = Source;
				Source = PressedSource;
			}
			isMouseDown = true;
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			if (!Source.Equals(savedSource) && savedSource != null)
			{
				Source = savedSource;
			}
			// Pressed is raised only when the button went down on this control first, so a release
			// that started elsewhere is ignored.
			if (isMouseDown)
			{
				isMouseDown = false;
				OnPressedEvent();
			}
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			// This only acts while the pressed image is still showing. The press is cancelled only
			// in this case, so a release after leaving raises nothing.
			if (Source.Equals(savedSource) || savedSource == null)
				return;

			Source = savedSource;
			isMouseDown = false;
		}

		private bool isMouseDown;
		private ImageSource savedSource;
	}
}
