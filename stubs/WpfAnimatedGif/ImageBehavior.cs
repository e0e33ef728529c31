// Stand-in for WpfAnimatedGif.ImageBehavior (the WpfAnimatedGif library is not served here).
// Only the members Dispatcher.Controls calls: AutoStart, IsAnimationLoaded, AnimationController.
// Setting AutoStart on an Image whose Source is a GIF loads its frames and starts the animation
// when AutoStart is true; the controller then plays, pauses and seeks it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AutoStartProperty =
            DependencyProperty.RegisterAttached("AutoStart", typeof(bool), typeof(ImageBehavior),
                new PropertyMetadata(true, AutoStartChanged));

        private static readonly DependencyProperty AnimationControllerProperty =
            DependencyProperty.RegisterAttached("AnimationController", typeof(ImageAnimationController), typeof(ImageBehavior),
                new PropertyMetadata(null));

        public static bool GetAutoStart(Image image)
        {
            return (bool)image.GetValue(AutoStartProperty);
        }

        public static void SetAutoStart(Image image, bool value)
        {
            image.SetValue(AutoStartProperty, value);
            // The value may equal the default, which raises no change: load here as well.
            EnsureController(image);
        }

        public static bool GetIsAnimationLoaded(Image image)
        {
            return GetAnimationController(image) != null;
        }

        public static ImageAnimationController GetAnimationController(Image image)
        {
            return (ImageAnimationController)image.GetValue(AnimationControllerProperty);
        }

        private static void AutoStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image image)
            {
                EnsureController(image);
            }
        }

        private static void EnsureController(Image image)
        {
            var controller = GetAnimationController(image);
            if (controller == null)
            {
                controller = ImageAnimationController.Create(image);
                if (controller == null)
                {
                    return;
                }
                image.SetValue(AnimationControllerProperty, controller);
            }
            if (GetAutoStart(image))
            {
                controller.Play();
            }
        }
    }
}
