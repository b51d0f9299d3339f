// Stand-in for the Janus WinForms controls (a commercial library that is not served): thin
// subclasses of the WinForms controls, adding only the members that the BravaZa designers call.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Janus.Windows.UI
{
    public enum VisualStyle { Office2007 }
}

namespace Janus.Windows.UI.Dock
{
    public enum PanelVisualStyle { Office2003, VS2005, Office2007 }
}

namespace Janus.Windows.GridEX
{
    public enum TextAlignment { Near }
}

namespace Janus.Windows.GridEX.EditControls
{
    public class EditBox : TextBox
    {
        /// <summary>Near is the only alignment used: the TextBox default, left.</summary>
        public GridEX.TextAlignment TextAlignment { get; set; }
    }
}

namespace Janus.Windows.EditControls
{
    public enum ComboStyle { DropDownList }

    public class UIGroupBox : GroupBox, ISupportInitialize
    {
        public UI.Dock.PanelVisualStyle VisualStyle { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UIButton : Button
    {
        private System.Drawing.Icon _icon;

        public System.Drawing.Icon Icon
        {
            get { return _icon; }
            set { _icon = value; Image = value == null ? null : value.ToBitmap(); }
        }
    }

    /// <summary>An entry of a UIComboBox: the text shown and the value kept behind it.</summary>
    public class UIComboBoxItem
    {
        public UIComboBoxItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; private set; }
        public object Value { get; private set; }
        public override string ToString() { return Text; }
    }

    public class UIComboBoxItemCollection
    {
        private readonly ComboBox.ObjectCollection _items;
        internal UIComboBoxItemCollection(ComboBox.ObjectCollection items) { _items = items; }
        public int Count { get { return _items.Count; } }
        public UIComboBoxItem this[int index] { get { return (UIComboBoxItem)_items[index]; } }
        public void Clear() { _items.Clear(); }
        public int Add(string text, object value) { return _items.Add(new UIComboBoxItem(text, value)); }
    }

    public class UIComboBox : ComboBox
    {
        private ComboStyle _comboStyle;

        public UIComboBox() { Items = new UIComboBoxItemCollection(base.Items); }

        public new UIComboBoxItemCollection Items { get; private set; }

        public new UIComboBoxItem SelectedItem
        {
            get { return (UIComboBoxItem)base.SelectedItem; }
            set { base.SelectedItem = value; }
        }

        public ComboStyle ComboStyle
        {
            get { return _comboStyle; }
            set { _comboStyle = value; DropDownStyle = ComboBoxStyle.DropDownList; }
        }

        public UI.VisualStyle VisualStyle { get; set; }

        /// <summary>Raised before the list opens; a handler may cancel the opening.</summary>
        public event CancelEventHandler DroppingDown;

        protected override void OnDropDown(EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            if (DroppingDown != null) DroppingDown(this, args);
            if (args.Cancel) { DroppedDown = false; return; }
            base.OnDropDown(e);
        }
    }
}

namespace Janus.Windows.CalendarCombo
{
    public enum DateFormat { DateTime }
    public enum VisualStyle { Office2003 }

    public class DropDownCalendar
    {
        public DateTime FirstMonth { get; set; }
        public string Name { get; set; }
        public VisualStyle VisualStyle { get; set; }
    }

    /// <summary>A date picker: Value is the date and time the user picks.</summary>
    public class CalendarCombo : DateTimePicker
    {
        private DateFormat _dateFormat;

        public CalendarCombo() { DropDownCalendar = new DropDownCalendar(); }

        public DropDownCalendar DropDownCalendar { get; private set; }

        public DateFormat DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; Format = DateTimePickerFormat.Custom; CustomFormat = "yyyy-MM-dd HH:mm"; }
        }
    }
}
