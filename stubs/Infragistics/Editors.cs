// Stand-in for the Infragistics.Controls.Editors namespace of the Infragistics WPF controls: the value
// editors (XamNumericInput and its bases), their ValueConstraint, and XamColorPicker. The editors keep
// Value converted to ValueType and raise ValueChanged; their theme template (Themes/Generic.xaml) is a
// plain TextBox on Value. Mask, format and spin settings are kept but not applied.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// What an editor does with a value that breaks its constraint.
    /// </summary>
    public enum InvalidValueBehavior
    {
        DisplayErrorMessage
    }

    /// <summary>
    /// When the spin buttons show.
    /// </summary>
    public enum SpinButtonDisplayMode
    {
        Always
    }

    /// <summary>
    /// Limits of an editor's value.
    /// </summary>
    public class ValueConstraint : DependencyObject
    {
        public static readonly DependencyProperty MinInclusiveProperty = DependencyProperty.Register(
            "MinInclusive", typeof(object), typeof(ValueConstraint), new PropertyMetadata(null));

        public static readonly DependencyProperty MaxInclusiveProperty = DependencyProperty.Register(
            "MaxInclusive", typeof(object), typeof(ValueConstraint), new PropertyMetadata(null));

        public object MinInclusive
        {
            get { return GetValue(MinInclusiveProperty); }
            set { SetValue(MinInclusiveProperty, value); }
        }

        public object MaxInclusive
        {
            get { return GetValue(MaxInclusiveProperty); }
            set { SetValue(MaxInclusiveProperty, value); }
        }
    }

    /// <summary>
    /// Base of the value editors: Value is held as the ValueType given, else as the type of the last value it held
    /// (text is parsed with FormatProvider, else with the editor's Language; empty text clears it; a value
    /// that does not convert is refused) and every change raises ValueChanged.
    /// </summary>
    public abstract class ValueInput : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ValueInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValueToType));

        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register(
            "ValueType", typeof(Type), typeof(ValueInput),
            new FrameworkPropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty ValueConstraintProperty = DependencyProperty.Register(
            "ValueConstraint", typeof(ValueConstraint), typeof(ValueInput), new PropertyMetadata(null));

        private Type heldType;

        static ValueInput()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueInput), new FrameworkPropertyMetadata(typeof(ValueInput)));
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Type ValueType
        {
            get { return (Type)GetValue(ValueTypeProperty); }
            set { SetValue(ValueTypeProperty, value); }
        }

        public ValueConstraint ValueConstraint
        {
            get { return (ValueConstraint)GetValue(ValueConstraintProperty); }
            set { SetValue(ValueConstraintProperty, value); }
        }

        public InvalidValueBehavior InvalidValueBehavior { get; set; }

        public string Format { get; set; }

        public IFormatProvider FormatProvider { get; set; }

        /// <summary>
        /// Value as text, in the editor's culture.
        /// </summary>
        public string Text
        {
            get { return Convert.ToString(Value, Culture); }
        }

        private IFormatProvider Culture
        {
            get { return FormatProvider ?? Language.GetSpecificCulture(); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueInput input = (ValueInput)d;
            input.heldType = e.NewValue?.GetType() ?? input.heldType;
            input.ValueChanged?.Invoke(input, EventArgs.Empty);
        }

        private static object CoerceValueToType(DependencyObject d, object value)
        {
            ValueInput input = (ValueInput)d;
            Type valueType = input.ValueType ?? input.heldType;

            // A ValueType not given yields to the type of the value held, or of a value (not text) brought first.
            if (DependencyPropertyHelper.GetValueSource(input, ValueTypeProperty).BaseValueSource == BaseValueSource.Default)
            {
                valueType = input.heldType ?? (value is string ? input.ValueType : value?.GetType());
            }

            if (value == null || valueType == null)
            {
                return value;
            }

            if (value is string text && text.Length == 0)
            {
                return null;
            }

            Type type = Nullable.GetUnderlyingType(valueType) ?? valueType;

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            try
            {
                return Convert.ChangeType(value, type, input.Culture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// Editor with an input mask and spin buttons.
    /// </summary>
    public class XamMaskedInput : ValueInput
    {
        public static readonly DependencyProperty SpinIncrementProperty = DependencyProperty.Register(
            "SpinIncrement", typeof(object), typeof(XamMaskedInput), new PropertyMetadata(null));

        public object SpinIncrement
        {
            get { return GetValue(SpinIncrementProperty); }
            set { SetValue(SpinIncrementProperty, value); }
        }

        public string Mask { get; set; }

        public char PromptChar { get; set; }

        public SpinButtonDisplayMode SpinButtonDisplayMode { get; set; }
    }

    /// <summary>
    /// Numeric editor; typed text is a double until ValueType or a value brought says otherwise.
    /// </summary>
    public class XamNumericInput : XamMaskedInput
    {
        static XamNumericInput()
        {
            ValueTypeProperty.OverrideMetadata(typeof(XamNumericInput), new FrameworkPropertyMetadata(typeof(double)));
        }
    }

    /// <summary>
    /// Colour picker; opening its drop-down raises DropDownOpened.
    /// </summary>
    public class XamColorPicker : Control
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            "IsDropDownOpen", typeof(bool), typeof(XamColorPicker),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        public event EventHandler DropDownOpened;

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                XamColorPicker picker = (XamColorPicker)d;
                picker.DropDownOpened?.Invoke(picker, EventArgs.Empty);
            }
        }
    }
}
