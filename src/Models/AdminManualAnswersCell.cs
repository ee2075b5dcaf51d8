/*
 * Holds one cell of the manual answer grid: either a header whose Code carries a title, or a
 * question cell whose nullable Value is an answer position from 1 to MaxValue. Setting Value runs
 * Validate, which records or clears the messages in propErrors and raises ErrorsChanged, so a WPF
 * binding can then query GetErrors and HasErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Prism.Mvvm;

namespace Welronia.Fpsico.Models
{
    public class AdminManualAnswersCell : BindableBase, INotifyDataErrorInfo
    {
        private string _code;
        private int? _value;
        private int _maxValue;
        private bool _isHeader;

        #region [También implementamos funciones para validar los datos que nos envían]
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Maps a property name to its messages; only the key "Value" is ever written, and Validate
        /// appends the same message again on every out-of-range assignment, so the list can hold
        /// repeats.
        /// </summary>
        public Dictionary<string, List<string>> propErrors = new Dictionary<string, List<string>>();

        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errorsForName = new List<string>();

            if (propertyName != null)
            {
                // When the name has no entry, TryGetValue sets errorsForName to null, so null is
                // returned rather than the empty list created above.
                propErrors.TryGetValue(propertyName, out errorsForName);
                return errorsForName;
            }
            else
            {
                return null;
            }
        }

        public bool HasErrors
        {
            get
            {
                // A null Value never counts as an error, even while old messages remain in
                // propErrors.
                try
                {
                    //La propiedad devolverá verdadero sólo cuando sea erroneo el valor  
                    return (propErrors.Values.FirstOrDefault(r => r.Count > 0) != null && Value != null);
                }
                catch (Exception)
                {
                    // Ante cualquier excepción se considera que hay errores
                    return true;
                }
            }
        }

        #endregion
        public string Code
        {
            get { return _code; }
            set
            {
                SetProperty(ref _code, value);
            }
        }
        public int? Value
        {
            get { return _value; }
            set
            {
                SetProperty(ref _value, value);
                // Validate runs after SetProperty, so it checks the new Value against whatever
                // MaxValue holds at that moment; setting MaxValue later does not check the value
                // again.
                Validate();
            }
        }

        public int MaxValue
        {
            get { return _maxValue; }
            set { SetProperty(ref _maxValue, value); }
        }

        public bool IsHeader
        {
            get { return _isHeader; }
            set { SetProperty(ref _isHeader, value); }
        }

        public int RelatedQuestionId { get; internal set; }

        private void Validate()
        {
            string error = "Value has to be lesser than MaxValue and != 0";
            // Comparisons with a null Value are false, so null takes the else branch and clears
            // the errors; with MaxValue 4, the values 5 and 0 are errors and 1 to 4 are valid.
            if (Value > MaxValue || Value <= 0)
            {
                if (propErrors.ContainsKey("Value"))
                {
                    propErrors["Value"].Add(error);
                }
                else
                {
                    propErrors.Add("Value", new List<string>() { error });
                }
            }
            else
            {
                // Clears every key, not only "Value".
                propErrors.Clear();
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Value)));
        }
    }
}
