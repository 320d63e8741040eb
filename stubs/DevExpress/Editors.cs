// Stand-in for DevExpress WPF editors (DevExpress.Xpf.Editors, .Editors.Settings): ComboBoxEdit, SpinEdit, CheckEdit
// and PopupColorEdit on the WPF ComboBox, TextBox and CheckBox, with EditValue, EditValueChanged and custom display
// text; ButtonInfo/ButtonEditSettings describe the command buttons of a grid column.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
        public CustomDisplayTextEventArgs(object editValue, string displayText)
        {
            EditValue = editValue;
            DisplayText = displayText;
        }

        public object EditValue { get; private set; }
        public string DisplayText { get; set; }
    }

    public delegate void ClosePopupEventHandler(object sender, ClosePopupEventArgs e);

    public class ClosePopupEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// A drop-down list whose EditValue is the selected item's value.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValueChanged));

        public event EditValueChangedEventHandler EditValueChanged;
        public event RoutedEventHandler SelectedIndexChanged;
        public event ClosePopupEventHandler PopupClosed;

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>
        /// The selected item's value: its SelectedValuePath value, or the content of an item container, or the item.
        /// </summary>
        public object SelectedItemValue
        {
            get { return string.IsNullOrEmpty(SelectedValuePath) ? ValueOf(SelectedItem) : SelectedValue; }
        }

        public bool IsTextEditable
        {
            get { return IsEditable; }
            set { IsEditable = value; }
        }

        public void ShowPopup()
        {
            IsDropDownOpen = true;
        }

        private static void OnEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (ComboBoxEdit)d;
            if (!Equals(edit.SelectedItemValue, e.NewValue))
            {
                if (string.IsNullOrEmpty(edit.SelectedValuePath))
                {
                    edit.SelectedItem = edit.Items.Cast<object>().FirstOrDefault(i => Equals(ValueOf(i), e.NewValue));
                }
                else
                {
                    edit.SelectedValue = e.NewValue;
                }
            }
            edit.EditValueChanged?.Invoke(edit, new EditValueChangedEventArgs(e.OldValue, e.NewValue));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedIndex >= 0)
            {
                EditValue = SelectedItemValue;
            }
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
        }

        private static object ValueOf(object item)
        {
            var container = item as ContentControl;
            return container != null ? container.Content : item;
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            PopupClosed?.Invoke(this, new ClosePopupEventArgs());
        }
    }

    /// <summary>
    /// A number box: shows its Value through CustomDisplayText while it has no focus, and takes the typed number
    /// when it loses focus.
    /// </summary>
    public class SpinEdit : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public event EditValueChangedEventHandler EditValueChanged;
        public event CustomDisplayTextEventHandler CustomDisplayText;

        /// <summary>
        /// Unlike the DevExpress SpinEdit, this box has no spin buttons and no Increment, MinValue
        /// or MaxValue. Value changes only through code or through a number typed before focus
        /// leaves.
        /// </summary>
        public SpinEdit()
        {
            ShowValue();
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public object EditValue
        {
            get { return Value; }
            set { Value = Convert.ToDecimal(value, CultureInfo.CurrentCulture); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (SpinEdit)d;
            edit.ShowValue();
            edit.EditValueChanged?.Invoke(edit, new EditValueChangedEventArgs(e.OldValue, e.NewValue));
        }

        private void ShowValue()
        {
            if (IsKeyboardFocusWithin)
            {
                Text = Value.ToString(CultureInfo.CurrentCulture);
                return;
            }
            var args = new CustomDisplayTextEventArgs(Value, Value.ToString(CultureInfo.CurrentCulture));
            CustomDisplayText?.Invoke(this, args);
            Text = args.DisplayText;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            Text = Value.ToString(CultureInfo.CurrentCulture);
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            decimal typed;
            if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out typed))
            {
                Value = typed;
            }
            ShowValue();
            base.OnLostFocus(e);
        }
    }

    public class CheckEdit : CheckBox
    {
        public event EditValueChangedEventHandler EditValueChanged;

        public object EditValue
        {
            get { return IsChecked; }
            set { IsChecked = (bool?)value; }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            // The old and new values are fixed here. Leaving the indeterminate (null) state still
            // reports false as the old value, where the DevExpress CheckEdit reports the actual
            // previous EditValue.
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(false, true));
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(true, false));
        }
    }

    /// <summary>
    /// A drop-down of colour swatches (the named WPF colours plus any colour set in code).
    /// </summary>
    public class PopupColorEdit : ComboBox
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(PopupColorEdit),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public event RoutedEventHandler ColorChanged;

        /// <summary>
        /// Unlike the DevExpress PopupColorEdit, which opens a colour palette with a chooser, this
        /// lists one swatch per named WPF colour in a plain drop-down.
        /// </summary>
        public PopupColorEdit()
        {
            foreach (var property in typeof(Colors).GetProperties())
            {
                Items.Add(Swatch((Color)property.GetValue(null, null)));
            }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static Rectangle Swatch(Color color)
        {
            return new Rectangle { Width = 40, Height = 14, Fill = new SolidColorBrush(color) };
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (PopupColorEdit)d;
            var color = (Color)e.NewValue;
            var swatch = edit.Items.OfType<Rectangle>().FirstOrDefault(r => ((SolidColorBrush)r.Fill).Color == color);
            if (swatch == null)
            {
                swatch = Swatch(color);
                edit.Items.Add(swatch);
            }
            edit.SelectedItem = swatch;
            edit.ColorChanged?.Invoke(edit, new RoutedEventArgs());
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var swatch = SelectedItem as Rectangle;
            if (swatch != null)
            {
                Color = ((SolidColorBrush)swatch.Fill).Color;
            }
        }
    }

    /// <summary>
    /// A command button shown in a grid cell; the cell's row is its command parameter.
    /// </summary>
    public class ButtonInfo
    {
        public ICommand Command { get; set; }
        public object Content { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public abstract class BaseEditSettings : DependencyObject
    {
    }

    public class ButtonEditSettings : BaseEditSettings
    {
        public ButtonEditSettings()
        {
            Buttons = new ObservableCollection<DevExpress.Xpf.Editors.ButtonInfo>();
        }

        public ObservableCollection<DevExpress.Xpf.Editors.ButtonInfo> Buttons { get; private set; }
    }
}
