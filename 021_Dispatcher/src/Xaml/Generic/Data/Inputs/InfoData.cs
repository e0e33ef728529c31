/*
 * Display-only text value that counts as present when non-empty.
 */
using System;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class InfoData : BaseInput
    {
        public string Value { get; set; }
        
        public override bool HasValue => !String.IsNullOrEmpty(Value);
    }
}
