/*
 * Keypad-style money entry label: it keeps the raw typed characters in stringValue, reformats them
 * as a decimal with StringFormat on every change, and shows the result as Content. Key presses
 * arrive through Add, ClearLast and ClearAll. A whole value arrives through Text, whose setter and
 * change callback both route it to Set. Each path ends in Update, which writes Content. The
 * Content change callback then copies Content back into TextProperty and raises ContentChanged.
 * The isValueBindSet flag marks a value loaded through Text, so the next Add replaces it instead
 * of appending to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Converters;
using Dispatcher.Controls.Helpers;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Inputs
{
  public class MoneyInput : BaseLabel, IBaseInput
  {
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(MoneyInput), new PropertyMetadata(string.Empty, TextChangedCallback));

    /// <summary>
    /// True after a whole value has been loaded through Set, so the next Add starts from an empty
    /// buffer; an Add that does not stop on a second decimal point clears it again.
    /// </summary>
    private bool isValueBindSet = false;

    #region Public properties

    public static readonly DependencyProperty MaxCharsProperty =
        DependencyProperty.Register("MaxChars", typeof(Int32?), typeof(MoneyInput), new PropertyMetadata(default(System.Windows.PropertyChangedCallback)));

    static MoneyInput()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MoneyInput), new FrameworkPropertyMetadata(typeof(MoneyInput)));
        ContentProperty.OverrideMetadata(typeof(MoneyInput), new FrameworkPropertyMetadata(string.Empty, OnContentChanged));
    }

    private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var moneyInput = d as MoneyInput;

      if (moneyInput != null && e.NewValue != null)
      {
        // Skips reloading when the new text is the same object already held as Content, which
        // happens when OnContentChanged writes Content back into Text.
        if (moneyInput.Content != e.NewValue)
        {
          moneyInput.SetTextValue(e.NewValue.ToString());
          moneyInput.NotifyPropertyChanged("IsEmpty");
        }
      }
    }

    public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
        "StringFormat", typeof(string), typeof(MoneyInput), new PropertyMetadata("N2", PropertyChangedCallback));

    public string Text
    {
      get { return (string)GetValue(TextProperty) ?? string.Empty; }
      set
      {
        SetValue(TextProperty, value);
        SetTextValue(value);
      }
    }

    private void SetTextValue(string textValue)
    {
      Set(textValue);
    }

    public bool IsEmpty { get { return string.IsNullOrEmpty(Text); } }

    #endregion

    #region Events

    public event DependencyPropertyChangedEventHandler ContentChanged;
    private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var moneyInput = d as MoneyInput;
      if (moneyInput != null)
      {
        // Mirrors the formatted Content into TextProperty, which runs TextChangedCallback in turn.
        moneyInput.SetValue(TextProperty, moneyInput.Content.ToString());
        moneyInput.NotifyPropertyChanged("Text");
        if (moneyInput.ContentChanged != null)
        {
          var eventArgs = new DependencyPropertyChangedEventArgs(ContentProperty, e.OldValue, e.NewValue);
          moneyInput.ContentChanged(moneyInput, eventArgs);
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Raw entry buffer: the digits and at most one '.' typed through Add, or the normalised value
    /// from Set; Update formats it for display.
    /// </summary>
    string stringValue = string.Empty;

    private string Unstrip(string text)
    {
      // Normalises a typed or bound value by turning a comma into a point and dropping spaces, so
      // "1 234,50" becomes "1234.50".
      return text.Replace(',', '.').Replace(" ", string.Empty);
    }

    /// <summary>
    /// Drops leading zeros from the buffer, e.g. "007" becomes "7" and "0.5" becomes ".5".
    /// </summary>
    private void RemoveFirstZeros()
    {
      while (stringValue.Length != 0 && stringValue[0] == '0')
      {
        stringValue = stringValue.Remove(0, 1);
      }
    }

    public void ClearLast()
    {
      if (stringValue.Length > 0)
      {
        int index = stringValue.Length - 1;
        // A trailing decimal point is removed together with the digit before it, so "12." becomes
        // "1"; a lone "." just becomes empty.
        if (stringValue[index] == '.' && stringValue.Length > 1)
        {
          index--;
        }
        stringValue = stringValue.Remove(index);
      }
      Update();
    }

    public void ClearAll()
    {
      stringValue = string.Empty;
      Update();
    }

    public void SetHighlight(bool value)
    {
      IsHighlighted = value;
    }

    
    /// <summary>
    /// Appends one typed character. Input that is still longer than one character after Unstrip
    /// adds nothing, though it still clears a bound value and refreshes the display.
    /// </summary>
    public void Add(string textValue)
    {
        textValue = Unstrip(textValue);
        RemoveFirstZeros();
        if (isValueBindSet)
        {
            stringValue = string.Empty; 
        }
        if (textValue.Length == 1)
        {
            // A null MaxChars prints as an empty string, so no length limit applies; otherwise the
            // buffer may grow to MaxChars characters.
            if (string.IsNullOrEmpty(MaxChars.ToString()) || stringValue.Length < MaxChars)
            {
                // A second decimal point is ignored, and the method returns without calling
                // Update.
                if (textValue == "." && stringValue.Contains("."))
                {
                    return; 
                }
                else
                {
                    stringValue += textValue; 
                }
            }
        }
        isValueBindSet = false;
        Update();
    }

    private void Set(string textValue)
    {
        stringValue = Unstrip(textValue);
        RemoveFirstZeros();
        isValueBindSet = true;
        Update();
    }

    #region Properties

    public int? MaxChars
    {
      get { return (Int32?)GetValue(MaxCharsProperty); }
      set { SetValue(MaxCharsProperty, value); }
    }

    public string StringFormat
    {
      get { return (string)GetValue(StringFormatProperty); }
      set { SetValue(StringFormatProperty, value); }
    }


    #endregion

    #region Methods

    private void Update()
    {
      // The buffer is parsed back to a decimal through DecimalConverter, with StringFormat as the
      // parameter. It is then formatted with StringFormat in ConverterHelper.Culture, so with the
      // default "N2" a buffer of "12.5" is shown with two decimals.
      decimal value = (decimal)new DecimalConverter().ConvertBack(Unstrip(stringValue), typeof(decimal), StringFormat, null);
      Content = value.ToString(StringFormat, ConverterHelper.Culture);
      NotifyPropertyChanged("Text");
    }
    #endregion

    #endregion

    #region IBaseInput Members

    /// <summary>
    /// Maps IBaseInput.Tag onto the element's own Tag.
    /// </summary>
    object IBaseInput.Tag
    {
      get
      {
        return this.Tag;
      }
      set
      {
        this.Tag = value;
      }
    }

    #endregion
  }
}
