// Stand-in for DevExpress.XtraEditors.Repository.RepositoryItem (outside library not available): an editor's settings and value events, shared by a standalone editor and grid or bar cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		private readonly AppearanceObject appearance = new AppearanceObject();
		private BaseEdit ownerEdit;
		private bool readOnly;
		private bool enabled = true;
		private BorderStyles borderStyle = BorderStyles.Default;
		private int updateCount;
		private int initCount;

		public event EventHandler EditValueChanged;
		public event ChangingEventHandler EditValueChanging;
		public event EventHandler PropertiesChanged;

		public RepositoryItem()
		{
			Name = string.Empty;
			AutoHeight = true;
			AllowFocused = true;
		}

		public string Name { get; set; }
		public bool AutoHeight { get; set; }
		public bool AllowFocused { get; set; }
		public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
		public string NullText { get; set; }

		public AppearanceObject Appearance
		{
			get { return appearance; }
		}

		public BaseEdit OwnerEdit
		{
			get { return ownerEdit; }
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; OnPropertiesChanged(); }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; OnPropertiesChanged(); }
		}

		public BorderStyles BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; OnPropertiesChanged(); }
		}

		private bool IsLockUpdate
		{
			get { return updateCount > 0 || initCount > 0; }
		}

		internal void SetOwnerEdit(BaseEdit edit)
		{
			ownerEdit = edit;
		}

		public virtual void Assign(RepositoryItem item)
		{
			if (item == null)
				return;
			BeginUpdate();
			try
			{
				Name = item.Name;
				AutoHeight = item.AutoHeight;
				AllowFocused = item.AllowFocused;
				EditValueChangedFiringMode = item.EditValueChangedFiringMode;
				NullText = item.NullText;
				readOnly = item.readOnly;
				enabled = item.enabled;
				borderStyle = item.borderStyle;
				appearance.Assign(item.appearance);
				EditValueChanged = item.EditValueChanged;
				EditValueChanging = item.EditValueChanging;
			}
			finally
			{
				EndUpdate();
			}
		}

		public virtual BaseEdit CreateEditor()
		{
			BaseEdit edit = CreateEditorCore();
			edit.Properties.Assign(this);
			return edit;
		}

		protected virtual BaseEdit CreateEditorCore()
		{
			return new TextEdit();
		}

		public virtual BaseEditViewInfo CreateViewInfo()
		{
			return new BaseEditViewInfo(this);
		}

		public virtual string GetDisplayText(object editValue)
		{
			if (editValue == null || editValue is DBNull)
				return NullText ?? string.Empty;
			// Uses plain ToString with no display format; DevExpress formats the value through the
			// item's DisplayFormat settings.
			return editValue.ToString();
		}

		public virtual void BeginUpdate()
		{
			updateCount++;
		}

		public virtual void EndUpdate()
		{
			if (updateCount > 0 && --updateCount == 0)
				OnPropertiesChanged();
		}

		public virtual void BeginInit()
		{
			initCount++;
		}

		public virtual void EndInit()
		{
			if (initCount > 0 && --initCount == 0)
				OnPropertiesChanged();
		}

		protected internal virtual void OnPropertiesChanged()
		{
			if (IsLockUpdate)
				return;
			if (ownerEdit != null)
				ownerEdit.OnPropertiesChanged();
			if (PropertiesChanged != null)
				PropertiesChanged(this, EventArgs.Empty);
		}

		protected internal virtual void RaiseEditValueChanging(ChangingEventArgs e)
		{
			if (EditValueChanging != null)
				EditValueChanging(ownerEdit ?? (object)this, e);
		}

		protected internal virtual void RaiseEditValueChanged(EventArgs e)
		{
			if (EditValueChanged != null)
				EditValueChanged(ownerEdit ?? (object)this, e);
		}
	}

	public class RepositoryItemCollection : CollectionBase
	{
		public RepositoryItem this[int index]
		{
			get { return (RepositoryItem)List[index]; }
		}

		public int Add(RepositoryItem item)
		{
			int index = List.IndexOf(item);
			return index >= 0 ? index : List.Add(item);
		}
	}
}
