/*
 * On-screen WPF keyboard control. At construction it gathers the buttons from its layout grids,
 * then labels each key by converting its Key tag to a character for the current culture and shift
 * state. Presses on Key-tagged buttons are forwarded to the attached IBaseInput as additions or
 * deletions, while buttons tagged with a culture name switch the layout. Dependency properties for
 * disabled characters, language buttons and the empty-target flag feed back into relabeling
 * through their change callbacks, and each relabel ends by reapplying the disabled characters and
 * raising LayoutChanged. Shift state lives in a plain field, while upper case also depends on
 * IsCapsed and CapsLocked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Controls.Buttons.Keyboard;
using Interfaces.UI.Interfaces;
using Utilities;

namespace Dispatcher.Keyboards
{
    /// <summary>
    /// Interaction logic for Keyboard.xaml
    /// </summary>
    public partial class Keyboard : INotifyPropertyChanged
    {
        /// <summary>
        /// Signature of LayoutChanged; the sender is the keyboard whose labels were just
        /// recomputed.
        /// </summary>
        public delegate void KeyboardLayoutChangedDelegate(object sender);

        /// <summary>
        /// Has no default value, so an unset culture is null and the Culture getter falls back to
        /// the language context's culture. Changes run CultureChangeCallback.
        /// </summary>
        public static readonly DependencyProperty CultureProperty =
            DependencyProperty.Register("Culture", typeof (CultureInfo), typeof (Keyboard),
                                        new PropertyMetadata(CultureChangeCallback));

        /// <summary>
        /// The default empty string means no key is disabled. A new value relabels the whole
        /// keyboard through MarkButtons.
        /// </summary>
        public static readonly DependencyProperty DisabledCharsProperty =
            DependencyProperty.Register("DisabledChars", typeof (string), typeof (Keyboard),
                                        new PropertyMetadata(string.Empty, DisabledCharsChangeCallback));

        /// <summary>
        /// The three language flags default to true. A change to any of them can move the keyboard
        /// off that language when it is the current one.
        /// </summary>
        public static readonly DependencyProperty UAButtonEnabledProperty =
            DependencyProperty.Register("UAButtonEnabled", typeof(bool), typeof(Keyboard),
             new PropertyMetadata(true, UAButtonEnabledChangedCallback));

        public static readonly DependencyProperty RUButtonEnabledProperty =
            DependencyProperty.Register("RUButtonEnabled", typeof (bool), typeof (Keyboard),
                                        new PropertyMetadata(true, RUButtonEnabledChangedCallback));

        public static readonly DependencyProperty ENButtonEnabledProperty =
            DependencyProperty.Register("ENButtonEnabled", typeof(bool), typeof(Keyboard),
                                        new PropertyMetadata(true, ENButtonEnabledChangedCallback));

        /// <summary>
        /// Neither AutoShift nor CapsLocked has a change callback, so changing them relabels
        /// nothing until MarkButtons runs for another reason.
        /// </summary>
        public static readonly DependencyProperty AutoShiftProperty =
            DependencyProperty.Register("AutoShift", typeof(bool), typeof(Keyboard),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty CapsLockedProperty =
            DependencyProperty.Register("CapsLocked", typeof (bool), typeof (Keyboard),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Toggling this flag recomputes the shift state, which lets AutoShift capitalise the first
        /// character typed into an empty target.
        /// </summary>
        public static readonly DependencyProperty TargetIsEmptyProperty =
            DependencyProperty.Register("TargetIsEmpty", typeof (bool), typeof (Keyboard),
                               new PropertyMetadata(false, TargetIsEmptyPropertyChangedCallback));

        public static readonly DependencyProperty AttachedControlProperty =
            DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(Keyboard), new PropertyMetadata(null));

        /// <summary>
        /// Buttons found at construction. Buttons added to the layout later are never labeled or
        /// disabled.
        /// </summary>
        private readonly Button[] cachedKeyboardKeys;
        private bool isShifted;
        private bool isCapsed;

        /// <summary>
        /// InitializeComponent must run first because CacheKeys reads the named keyboard panel it
        /// creates. MarkButtons then gives the keys their initial labels; it reads Culture, which
        /// may go through ModuleContext.LanguageContext.
        /// </summary>
        public Keyboard()
        {
            InitializeComponent();

            cachedKeyboardKeys = CacheKeys();
            MarkButtons();
        }

        /// <summary>
        /// Digit keys: their labels follow only the shift state, not caps, so caps lock alone does
        /// not turn them into symbols.
        /// </summary>
        private readonly Key[] capsUnsensetive = new[] {
            Key.D0,
            Key.D1,
            Key.D2,
            Key.D3,
            Key.D4,
            Key.D5,
            Key.D6,
            Key.D7,
            Key.D8,
            Key.D9
        };

        /// <summary>
        /// Keys listed here are never relabeled and never disabled by DisabledChars, so Backspace
        /// stays usable.
        /// </summary>
        private readonly Key[] protectedKeys = new[] {
            Key.Back
        };

        /// <summary>
        /// Keys tagged Key.None keep the content set in XAML. They are skipped when labeling but
        /// still take part in DisabledChars matching.
        /// </summary>
        private readonly Key[] tagUnsensetive = new[] {
            Key.None
        };

        /// <summary>
        /// Collects buttons that are direct children of grids that are themselves direct children
        /// of the keyboard panel, in grid order and then child order. Buttons nested any deeper are
        /// not included.
        /// </summary>
        private Button[] CacheKeys()
        {
            return keyboard.Children.OfType<Grid>()
                           .Aggregate(new List<Button>(),
                                      (current, grid) =>
                                      current.Concat(grid.Children.OfType<Button>()).ToList())
                .ToArray();
        }

        /// <summary>
        /// Relabels the cached keys for the current culture and shift state, then reapplies
        /// DisabledChars against the new labels and raises LayoutChanged.
        /// </summary>
        private void MarkButtons()
        {
            var culture = Culture;

            foreach (var button in cachedKeyboardKeys)
            {
                // Buttons whose Tag is null or not a Key, such as language buttons tagged with a
                // culture name, throw on the unboxing cast and are skipped by the catches below.
                try
                {
                    var key = (Key) button.Tag;

                    if (protectedKeys.Contains(key))
                    {
                        continue;
                    }

                    // Example: with CapsLocked true and shift off, a letter key gets its
                    // upper-case form while the 1 key keeps its unshifted character.
                    var upper = capsUnsensetive.Contains(key) ? isShifted : UpperCase;


                    // AltGr state is read only from TextKeyboardButton instances; other buttons
                    // are converted as if AltGr were released.
                    var altgrImpact = button is TextKeyboardButton &&
                                      ((TextKeyboardButton) button).IsAltGrPressed;

                    if (!tagUnsensetive.Contains(key))
                    {
                        button.Content = Utilities.Keyboard.ToUnicodeSafe(key, upper, altgrImpact, culture.LCID);
                    }
                }
                catch (NullReferenceException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }

            // Must follow relabeling because enabling is decided by comparing each key's new
            // content with DisabledChars.
            DisableChars();

            OnLayoutChanged();
        }

        /// <summary>
        /// Concatenates labels exactly one character long, in cached key order, and drops longer
        /// labels. Example: labels a, b and a longer name on another key give ab.
        /// </summary>
        public string AllVisibleChars
        {
            get
            {
                return cachedKeyboardKeys.Select(button => button.Content.ToString())
                                         .Where(content => content.Length == 1)
                                         .Aggregate(string.Empty, (current, content) => current + content);
            }
        }

        /// <summary>
        /// Enables or disables Key-tagged buttons. Buttons whose Tag is not a Key fail the cast
        /// before the clear check and are left untouched, even when the list is emptied.
        /// </summary>
        private void DisableChars()
        {
            var clear = string.IsNullOrEmpty(DisabledChars);

            foreach (var button in cachedKeyboardKeys)
            {
                try
                {
                    var key = (Key) button.Tag;

                    if (clear)
                    {
                        button.IsEnabled = true;
                        continue;
                    }

                    var content = button.Content.ToString();
                    // A key stays enabled when its label does not occur in DisabledChars (ordinal,
                    // case-sensitive) or when it is protected. Example: with DisabledChars 0123,
                    // the 1 key is disabled, a stays enabled, and Backspace stays enabled whatever
                    // its label.
                    var accessible = DisabledChars != null &&
                                     ((DisabledChars.IndexOf(content, StringComparison.Ordinal) == -1) ||
                                      protectedKeys.Contains(key));

                    button.IsEnabled = accessible;
                }
                catch (NullReferenceException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }
        }

        public event KeyboardLayoutChangedDelegate LayoutChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        public void OnLayoutChanged()
        {
            var handler = LayoutChanged;
            if(handler != null)
            {
                handler(this);
            }
        }

        public bool TargetIsEmpty
        {
            set { SetValue(TargetIsEmptyProperty, value); }
            get { return (bool) GetValue(TargetIsEmptyProperty); }
        }

        public bool AutoShift
        {
            set { SetValue(AutoShiftProperty, value); }
            get { return (bool)GetValue(AutoShiftProperty); }
        }

        public bool CapsLocked
        {
            set { SetValue(CapsLockedProperty, value); }
            get { return (bool) GetValue(CapsLockedProperty); }
        }

        /// <summary>
        /// Setting through this wrapper also raises PropertyChanged. A value changed by binding
        /// runs only the dependency property callback; the same holds for the RU and UA flags.
        /// </summary>
        public bool ENButtonEnabled
        {
            set
            {
                SetValue(ENButtonEnabledProperty, value);
                NotifyPropertyChanged("ENButtonEnabled");
            }
            get { return (bool)GetValue(ENButtonEnabledProperty); }
        }

        public bool RUButtonEnabled
        {
            set
            {
                SetValue(RUButtonEnabledProperty, value);
                NotifyPropertyChanged("RUButtonEnabled");
            }
            get { return (bool)GetValue(RUButtonEnabledProperty); }
        }

        public bool UAButtonEnabled
        {
            set
            {
                SetValue(UAButtonEnabledProperty, value);
                NotifyPropertyChanged("UAButtonEnabled");
            }
            get { return (bool)GetValue(UAButtonEnabledProperty); }
        }


        private static void TargetIsEmptyPropertyChangedCallback(DependencyObject dependencyObject,
                                                                 DependencyPropertyChangedEventArgs
                                                                     dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;
            if (keyboard != null)
            {
                keyboard.ResetShift();
            }
        }

        /// <summary>
        /// Shift is on exactly when the target is empty and AutoShift is set. Example: with
        /// AutoShift true, clearing the target gives IsShifted true; once text is present, the next
        /// call turns it off unless CapsLocked holds it in the IsShifted setter.
        /// </summary>
        public void ResetShift()
        {
            IsShifted = ((TargetIsEmpty) && (AutoShift));
        }

        

        /// <summary>
        /// Runs on every change of the flag. RestrictCultureInfo acts only when ru-RU is the
        /// current culture; the EN and UA callbacks below do the same for their cultures.
        /// </summary>
        private static void RUButtonEnabledChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
            {
                keyboard.RestrictCultureInfo("ru-RU");
            }
        }

        private static void ENButtonEnabledChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
            {
                keyboard.RestrictCultureInfo("en-US");
            }
        }

        private static void UAButtonEnabledChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var keyboard = dependencyObject as Keyboard;

            if (keyboard != null)
            {
                keyboard.RestrictCultureInfo("uk-UA");
            }
        }


        /// <summary>
        /// Moves the keyboard off the given culture when it is the current one. The replacement is
        /// the first other allowed culture in the order uk-UA, ru-RU, en-US. If none is allowed,
        /// InvariantCulture is set, which the Culture getter then reports as the language context's
        /// culture. Example: current uk-UA with RU disabled and EN enabled switches to en-US.
        /// </summary>
        private void RestrictCultureInfo(string restrictedCulture)
        {
            if (Culture.Name != restrictedCulture)
            {
                return;
            }

            var culture = AllowedCultures.FirstOrDefault(o => o.CultureName != restrictedCulture && o.Allowed);

            Culture = culture != null? new CultureInfo(culture.CultureName) : CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Relabels only when the new culture is one of the three known languages and its button
        /// flag is set. Any other culture, including InvariantCulture, leaves the labels as they
        /// were.
        /// </summary>
        private static void CultureChangeCallback(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            var keyboard = sender as Keyboard;
            var cultureInfo = eventArgs.NewValue as CultureInfo;

            if (cultureInfo != null && keyboard != null)
            {
                var isCultureEnabled = false;
                switch (cultureInfo.Name)
                {
                    case "en-US":
                        isCultureEnabled = keyboard.ENButtonEnabled;
                        break;
                    case "ru-RU":
                        isCultureEnabled = keyboard.RUButtonEnabled;
                        break;
                    case "uk-UA":
                        isCultureEnabled = keyboard.UAButtonEnabled;
                        break;
                }

                if (isCultureEnabled)
                {
                    keyboard.MarkButtons();
                }
            }
        }

        /// <summary>
        /// Runs the full MarkButtons pass, which ends by reapplying the new list through
        /// DisableChars.
        /// </summary>
        private static void DisabledCharsChangeCallback(DependencyObject sender,
                                                        DependencyPropertyChangedEventArgs eventArgs)
        {
            var keyboard = sender as Keyboard;

            if (keyboard == null)
            {
                return;
            }

            keyboard.MarkButtons();
        }

        public CultureInfo Culture
        {
            set
            {
                SetValue(CultureProperty, value);
                NotifyPropertyChanged("Culture");
            }
            get
            {
                // Null and InvariantCulture both read back as
                // ModuleContext.LanguageContext.Culture, so key conversion gets a concrete
                // language whenever that context provides one.
                var info = GetValue(CultureProperty) as CultureInfo;
                if (info == null || info.Equals(CultureInfo.InvariantCulture))
                {
                    return global::Dispatcher.Context.ModuleContext.LanguageContext.Culture;
                } 
                else
                {
                    return info;
                }
            }
        }

        public IBaseInput AttachedControl
        {
            set { SetValue(AttachedControlProperty, value); }
            get { return (IBaseInput)GetValue(AttachedControlProperty); }
        }

        public string DisabledChars
        {
            set
            {
                // Applies the list to the current labels at once. A new value also fires the
                // change callback, so assigning here relabels through MarkButtons as well.
                SetValue(DisabledCharsProperty, value);
                DisableChars();
            }
            get { return (string) GetValue(DisabledCharsProperty); }
        }

        public event EventHandler CultureChanged;


        /// <summary>
        /// Raised with the new CultureInfo as sender and null event args, so handlers must read the
        /// culture from the sender.
        /// </summary>
        private void OnCultureChanged(CultureInfo culture)
        {
            if(CultureChanged != null)
            {
                CultureChanged(culture, null);
            }
        }

        /// <summary>
        /// Dispatches a press by the button's Tag. A Key tag edits the attached input and updates
        /// shift, a non-empty string tag is taken as a culture name and switches the layout, and
        /// any other tag is ignored.
        /// </summary>
        public void KeyPressed(object sender, RoutedEventArgs e)
        {
            var button = e.Source as ContentControl;

            if (button == null)
            {
                return;
            }

            if (button.Tag is Key)
            {
                switch ((Key)button.Tag)
                {
                    // Caps and Shift presses add no text, and this method does not change their
                    // state.
                    case Key.Capital: break;
                    case Key.LeftShift: break;
                    case Key.RightShift: break;
                    // Backspace clears shift before deleting, so letters relabel in lower case
                    // unless CapsLocked holds shift on.
                    case Key.Back:
                        IsShifted = false;
                        ClearLast();
                        break;
                    // Space inserts its content and, with AutoShift, shifts so the next key typed
                    // is upper case.
                    case Key.Space:
                        Add(button.Content as string);
                        if (AutoShift)
                        {
                            IsShifted = true;
                        }
                        break;
                    // Ordinary keys are one-shot under shift: the character is added, then shift
                    // is released. A button whose content is not a string passes null to the
                    // attached control.
                    default:
                        Add(button.Content as string);
                        IsShifted = false;
                        break;
                }
            }
            else if (button.Tag is string && !string.IsNullOrEmpty(button.Tag.ToString()))
            {
                try
                {
                    // GetCultureInfo throws an ArgumentException-derived exception for unknown
                    // names. It is swallowed, so a bad tag leaves the culture unchanged.
                    var cultureInfo = CultureInfo.GetCultureInfo(button.Tag.ToString());
                    Culture = cultureInfo;
                    // CultureChanged fires even when CultureChangeCallback skipped relabeling
                    // because that language's button is disabled.
                    OnCultureChanged(cultureInfo);
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// Without an attached control, deletions here and additions in Add are dropped.
        /// </summary>
        private void ClearLast()
        {
            if (AttachedControl != null)
            {
                AttachedControl.ClearLast();
            }
        }

        private void Add(string content)
        {
            if (AttachedControl != null)
            {
                AttachedControl.Add(content);
            }
        }

        /// <summary>
        /// Backed by a plain field with manual notification rather than a dependency property.
        /// Every accepted change relabels all keys.
        /// </summary>
        public bool IsShifted
        {
            get { return isShifted; }
            set
            {
                if (isShifted == value)
                {
                    return;
                }

                // CapsLocked pins shift on. Example: with CapsLocked true and IsShifted true,
                // assigning false stores true again, yet the keys are still relabeled and the
                // notification still raised.
                isShifted = value || CapsLocked;
                MarkButtons();
                NotifyPropertyChanged("IsShifted");
            }
        }

        /// <summary>
        /// Stored as given, without CapsLocked's override, and it feeds only UpperCase, so digits
        /// ignore it.
        /// </summary>
        public bool IsCapsed
        {
            get { return isCapsed; }
            set
            {
                if (isCapsed == value)
                {
                    return;
                }

                isCapsed = value;
                MarkButtons();
                NotifyPropertyChanged("IsCapsed");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Letter keys are upper case when any of shift, IsCapsed or CapsLocked is on; digit keys
        /// use isShifted alone.
        /// </summary>
        private bool UpperCase
        {
            get { return ((isShifted) || (IsCapsed) || CapsLocked); }
        }

        /// <summary>
        /// Pairs a culture name with its language button flag, as a snapshot taken when
        /// AllowedCultures is read.
        /// </summary>
        private class AllowedCultureContainer
        {
            public readonly string CultureName;
            public readonly bool Allowed;

            public AllowedCultureContainer(string val, bool enabled)
            {
                CultureName = val;
                Allowed = enabled;
            }

        }

        /// <summary>
        /// Builds a new array from the current flags on each read. Its order, uk-UA then ru-RU then
        /// en-US, is the fallback preference in RestrictCultureInfo.
        /// </summary>
        private IEnumerable<AllowedCultureContainer> AllowedCultures
        {
            get
            {
                return new AllowedCultureContainer[]
                {
                    new AllowedCultureContainer("uk-UA", UAButtonEnabled),
                    new AllowedCultureContainer("ru-RU", RUButtonEnabled),
                    new AllowedCultureContainer("en-US", ENButtonEnabled)
                };
            }
        }
    }
}
