// Stands in for the PropertyGridEx library: a Windows Forms PropertyGrid that shows a collection of
// custom properties (plain values, or properties of another object bound by name), with drop-down
// lists, a "..." click editor and a file-name editor. Only the members the program calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;

namespace PropertyGridEx
{
	public class PropertyGridEx : PropertyGrid
	{
		readonly CustomPropertyCollection _item = new CustomPropertyCollection();
		bool _showCustomProperties;

		public PropertyGridEx()
		{
			_item.Changed += delegate { if (_showCustomProperties) ShowItems(); };
		}

		public CustomPropertyCollection Item { get { return _item; } }

		public bool ShowCustomProperties
		{
			get { return _showCustomProperties; }
			set { _showCustomProperties = value; if (value) ShowItems(); }
		}

		void ShowItems()
		{
			SelectedObject = null;
			SelectedObject = _item;
		}
	}

	public class CustomPropertyCollection : Collection<CustomProperty>, ICustomTypeDescriptor
	{
		internal event EventHandler Changed;

		public int Add(string name, object value, bool readOnly, string category, string description, bool visible)
		{
			Add(new CustomProperty(name, value, readOnly, category, description, visible));
			return Count - 1;
		}

		public int Add(string name, ref object obj, string propertyName, bool readOnly, string category, string description, bool visible)
		{
			Add(new CustomProperty(name, ref obj, propertyName, readOnly, category, description, visible));
			return Count - 1;
		}

		protected override void InsertItem(int index, CustomProperty item) { base.InsertItem(index, item); OnChanged(); }
		protected override void SetItem(int index, CustomProperty item) { base.SetItem(index, item); OnChanged(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
		protected override void ClearItems() { base.ClearItems(); OnChanged(); }
		void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
			foreach (CustomProperty cp in this)
				if (cp.Visible) pdc.Add(new CustomProperty.CustomPropertyDescriptor(cp));
			return pdc;
		}
		public PropertyDescriptorCollection GetProperties() { return GetProperties(null); }
		public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
		public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		public EventDescriptor GetDefaultEvent() { return null; }
		public PropertyDescriptor GetDefaultProperty() { return null; }
		public object GetEditor(Type editorBaseType) { return null; }
		public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
		public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
		public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
	}

	public class CustomProperty
	{
		readonly object _ref;
		readonly PropertyInfo _refProperty;
		object _value;

		public CustomProperty(string name, object value, bool readOnly, string category, string description, bool visible)
		{
			Name = name; _value = value; IsReadOnly = readOnly; Category = category; Description = description; Visible = visible;
		}

		public CustomProperty(string name, ref object obj, string propertyName, bool readOnly, string category, string description, bool visible)
			: this(name, null, readOnly, category, description, visible)
		{
			_ref = obj;
			_refProperty = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (_refProperty == null) throw new ArgumentException(propertyName + " is no property of " + obj.GetType().Name);
		}

		public string Name { get; set; }
		public bool IsReadOnly { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
		public bool Visible { get; set; }
		public object Datasource { get; set; }
		/// <summary>
		/// IsDropdownResizable is only stored in this stub, and the Datasource drop-down ignores
		/// it, whereas the library uses it to let that drop-down list be resized.
		/// </summary>
		public bool IsDropdownResizable { get; set; }
		public UICustomEventEditor.OnClick OnClick { get; set; }
		public bool UseFileNameEditor { get; set; }
		public UIFilenameEditor.FileDialogType FileNameDialogType { get; set; }
		public string FileNameFilter { get; set; }

		public object Value
		{
			get { return _refProperty != null ? _refProperty.GetValue(_ref, null) : _value; }
			set
			{
				if (_refProperty != null) _refProperty.SetValue(_ref, value, null);
				else _value = value;
			}
		}

		public Type ValueType
		{
			get
			{
				if (Datasource != null) return typeof(string);
				if (_refProperty != null) return _refProperty.PropertyType;
				return _value != null ? _value.GetType() : typeof(string);
			}
		}

		public class CustomPropertyDescriptor : PropertyDescriptor
		{
			readonly CustomProperty _cp;

			public CustomPropertyDescriptor(CustomProperty cp)
				: base(cp.Name, new Attribute[] { new CategoryAttribute(cp.Category), new DescriptionAttribute(cp.Description) })
			{
				_cp = cp;
			}

			public CustomProperty CustomProperty { get { return _cp; } }
			public override Type ComponentType { get { return typeof(CustomPropertyCollection); } }
			public override bool IsReadOnly { get { return _cp.IsReadOnly; } }
			public override Type PropertyType { get { return _cp.ValueType; } }
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }
			public override object GetValue(object component) { return _cp.Value; }
			public override void SetValue(object component, object value) { _cp.Value = value; OnValueChanged(component, EventArgs.Empty); }

			public override TypeConverter Converter
			{
				get { return _cp.Datasource != null ? new ListConverter(_cp.Datasource) : base.Converter; }
			}

			public override object GetEditor(Type editorBaseType)
			{
				if (editorBaseType == typeof(UITypeEditor))
				{
					if (_cp.OnClick != null) return new UICustomEventEditor();
					if (_cp.UseFileNameEditor) return new UIFilenameEditor();
				}
				return base.GetEditor(editorBaseType);
			}
		}

		// Drop-down of the items of Datasource.
		class ListConverter : StringConverter
		{
			readonly ArrayList _values = new ArrayList();
			public ListConverter(object source)
			{
				if (source is IEnumerable && !(source is string)) foreach (object o in (IEnumerable)source) _values.Add(o);
			}
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) { return new StandardValuesCollection(_values); }
		}
	}

	// "..." button that runs the item's OnClick handlers; the value they return becomes the new value.
	public class UICustomEventEditor : UITypeEditor
	{
		public delegate object OnClick(object sender, EventArgs e);

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) { return UITypeEditorEditStyle.Modal; }

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CustomProperty.CustomPropertyDescriptor pd = context == null ? null : context.PropertyDescriptor as CustomProperty.CustomPropertyDescriptor;
			if (pd == null || pd.CustomProperty.OnClick == null) return value;
			return pd.CustomProperty.OnClick(pd, EventArgs.Empty);
		}
	}

	// "..." button that picks a file with an open-file dialog (the only kind the program asks for).
	public class UIFilenameEditor : UITypeEditor
	{
		public enum FileDialogType { Open }

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) { return UITypeEditorEditStyle.Modal; }

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CustomProperty.CustomPropertyDescriptor pd = context == null ? null : context.PropertyDescriptor as CustomProperty.CustomPropertyDescriptor;
			if (pd == null) return value;
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				if (!string.IsNullOrEmpty(pd.CustomProperty.FileNameFilter)) dlg.Filter = pd.CustomProperty.FileNameFilter;
				if (value is string) dlg.FileName = (string)value;
				return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : value;
			}
		}
	}
}
