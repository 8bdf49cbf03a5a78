/*
 * Builds a PowerPoint ribbon tab with one toggle button that sets a linked-image state on the
 * current shape selection, and keeps the button's pressed state in step with that selection.
 * BuildRibbon must run once before ApplyToShapes, which shows or hides the tab and sets Pressed
 * from a ToggleSelection wrapper over the range. A click reads the selection again from
 * ShapeSource and raises the starting event. It then passes the new pressed state to
 * SetLinkedImage, raises the completed event in a finally block and releases the COM range.
 */
using System;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Lantevex.QuataTor.App.Common;
using Microsoft.Office.Interop.PowerPoint;

#pragma warning disable 1591

internal sealed partial class ToggleRibbon : IRibbonHost
{
	/// <summary>
	/// Null until BuildRibbon runs. ApplyToShapes returns early while it is null, and a second
	/// BuildRibbon call throws.
	/// </summary>
	private ADXRibbonTab adRibbonTab1;
	private ADXRibbonButton adRibbonButton_LinkImages;
	private event EventHandler _ToggleStarting;
	private event EventHandler _ToggleCompleted;

	public void AddClickHandler(EventHandler handler)
	{
		_ToggleStarting += handler;
	}

	public void RemoveClickHandler(EventHandler handler)
	{
		_ToggleStarting -= handler;
	}

	public void AddCompletedHandler(EventHandler handler)
	{
		_ToggleCompleted += handler;
	}

	public void RemoveCompletedHandler(EventHandler handler)
	{
		_ToggleCompleted -= handler;
	}

	public void BuildRibbon(global::System.ComponentModel.IContainer container, global::System.Windows.Forms.ImageList images)
	{
		if (adRibbonTab1 != null) throw new ApplicationException(StringTable.Get(-715912348));

		adRibbonButton_LinkImages = new ADXRibbonButton(container);
		adRibbonButton_LinkImages.Caption = StringTable.Get(-715911624);
		adRibbonButton_LinkImages.Id = StringTable.Get(-715911626) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		// Because this is a toggle, the pressed flag passed to OnClick carries the button's new
		// state, and that state is forwarded to SetLinkedImage.
		adRibbonButton_LinkImages.ToggleButton = true;
		adRibbonButton_LinkImages.Image = 0;
		adRibbonButton_LinkImages.ImageList = images;
		adRibbonButton_LinkImages.ImageTransparentColor = global::System.Drawing.Color.Transparent;
		adRibbonButton_LinkImages.Ribbons = ADXRibbons.msrPowerPointPresentation;
		adRibbonButton_LinkImages.Size = ADXRibbonXControlSize.Large;
		// Starts enabled, and ApplyToShapes changes only Pressed, never Enabled.
		adRibbonButton_LinkImages.Enabled = true;
		adRibbonButton_LinkImages.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adRibbonButton_LinkImages_OnClick);
		adRibbonButton_LinkImages.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(adRibbonButton_LinkImages_PropertyChanging);

		var adRibbonGroup = new ADXRibbonGroup(container);
		adRibbonGroup.Caption = StringTable.Get(-715911597);
		adRibbonGroup.Id = StringTable.Get(-715911831) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
		adRibbonGroup.Ribbons = ADXRibbons.msrPowerPointPresentation;
		adRibbonGroup.Controls.Add(adRibbonButton_LinkImages);

		adRibbonTab1 = new ADXRibbonTab(container);
		adRibbonTab1.Caption = StringTable.Get(-715911584);
		if (VersionManager.PowerPointMajorVersion == 15)
			adRibbonTab1.Caption = adRibbonTab1.Caption.ToUpperInvariant();

		adRibbonTab1.Context = StringTable.Get(-715912073);
		adRibbonTab1.Controls.Add(adRibbonGroup);
		adRibbonTab1.Id = StringTable.Get(-715911287) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonTab1.Ribbons = ADXRibbons.msrPowerPointPresentation;
		// Hidden until ApplyToShapes finds an active selection.
		adRibbonTab1.Visible = false;
	}

	public void ApplyToShapes(ShapeRange range)
	{
		if (adRibbonTab1 == null) return;

		using (var wrapper = new ToggleSelection(range))
		{
			if (wrapper.IsActive())
			{
				// Pressed mirrors the selection, so the toggle shows the current state when the
				// tab appears.
				adRibbonButton_LinkImages.Pressed = wrapper.HasLinkedImage();

				adRibbonTab1.Visible = true;
			}
			else
				adRibbonTab1.Visible = false;
		}
	}

	protected void RaiseToggleStarting()
	{
		if (_ToggleStarting != null)
			_ToggleStarting(this, EventArgs.Empty);
	}

	protected void RaiseToggleCompleted()
	{
		if (_ToggleCompleted != null)
			_ToggleCompleted(this, EventArgs.Empty);
	}

	void adRibbonButton_LinkImages_OnClick(object sender, IRibbonControl control, bool pressed)
	{
		var range = ShapeSource.GetSelectedShapes();
		if (range != null)
		{
			try
			{
				using (var wrapper = new ToggleSelection(range))
				{
					if (wrapper.IsActive())
					{
						// The events fire only for an active selection, and completed fires in
						// finally even if SetLinkedImage throws.
						RaiseToggleStarting();
						try
						{
							wrapper.SetLinkedImage(pressed);
						}
						finally
						{
							RaiseToggleCompleted();
						}
					}
				}
			}
			finally
			{
				// This handler owns the range it fetched and releases it on every path.
				ComHelper.ReleaseComObject(range);
			}
		}
	}

	void adRibbonButton_LinkImages_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
	{
		if (e.PropertyType == ADXRibbonControlPropertyType.Image)
		{
			// Major versions below 15 get the first image; 15 and above get the second.
			if (VersionManager.PowerPointMajorVersion < 15)
				e.Value = PropertyValues.ImageLink2007();
			else
				e.Value = PropertyValues.ImageLink2013();
		}
	}

	#region Nested type: ToggleSelection

	private sealed partial class ToggleSelection : IDisposable
	{
		/// <summary>
		/// Filled by Initialize from the range and cleared by Terminate when the wrapper is
		/// disposed.
		/// </summary>
		private Shape shape;
		private Shape picture;

		public ToggleSelection(ShapeRange range)
		{
			Initialize(range);
		}

		public void Dispose()
		{
			Terminate();
		}
	}

	#endregion
}
