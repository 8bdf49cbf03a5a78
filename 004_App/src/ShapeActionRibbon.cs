/*
 * Builds a PowerPoint ribbon tab with buttons to group and ungroup images and a drop-down that
 * lists image groups, and keeps these controls in step with the current shape selection.
 * BuildRibbon must run first: it creates the controls with the buttons disabled and the tab
 * hidden. ApplyToShapes later shows or hides the tab, enables the buttons and refills the
 * drop-down from a ShapeSelection wrapper over the given range. Each handler fetches the selected
 * shapes from ShapeSource and wraps them in a ShapeSelection. It then raises the starting event,
 * performs the action, raises the completed event in a finally block and releases the COM range.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Lantevex.QuataTor.App.Common;
using Microsoft.Office.Interop.PowerPoint;

#pragma warning disable 1591

internal sealed partial class ShapeActionRibbon : IRibbonHost
{
	/// <summary>
	/// Tab is created only by BuildRibbon, so a null tab means the controls were never built;
	/// ApplyToShapes returns early in that case.
	/// </summary>
	private ADXRibbonTab adRibbonTab1;
	private ADXRibbonButton adRibbonButton_GroupImages;
	private ADXRibbonButton adRibbonButton_UngroupImages;
	/// <summary>
	/// Items are added in the same order as ShapeSelection.GetGroups(), so an index from OnAction
	/// maps straight to a group index.
	/// </summary>
	private ADXRibbonDropDown adRibbonDropDown_GroupImagesByImage;
	/// <summary>
	/// Raised before every action, including a drop-down selection, not only button clicks.
	/// AddClickHandler and RemoveClickHandler are the only way to subscribe.
	/// </summary>
	private event EventHandler _ActionStarting;
	/// <summary>
	/// Raised after every action from a finally block, so it pairs with _ActionStarting even when
	/// the action throws.
	/// </summary>
	private event EventHandler _ActionCompleted;

	public void AddClickHandler(EventHandler handler)
	{
		_ActionStarting += handler;
	}

	public void RemoveClickHandler(EventHandler handler)
	{
		_ActionStarting -= handler;
	}

	public void AddCompletedHandler(EventHandler handler)
	{
		_ActionCompleted += handler;
	}

	public void RemoveCompletedHandler(EventHandler handler)
	{
		_ActionCompleted -= handler;
	}

	public void BuildRibbon(global::System.ComponentModel.IContainer container, global::System.Windows.Forms.ImageList images)
	{
		// BuildRibbon may run only once per instance; a second call throws rather than adding a
		// second set of controls to the container.
		if (adRibbonTab1 != null) throw new ApplicationException(StringTable.Get(-715912348));

		// Both buttons start disabled; in this class only ApplyToShapes enables them, once it sees
		// an active selection.
		adRibbonButton_GroupImages = new ADXRibbonButton(container);
		adRibbonButton_GroupImages.Caption = StringTable.Get(-715912057);
		// Each Id appends a new GUID string after the StringTable replacement, so each built
		// control gets its own Id.
		adRibbonButton_GroupImages.Id = StringTable.Get(-715912023) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		// The PropertyChanging handler below swaps in a version-specific image value whenever the
		// Image property changes.
		adRibbonButton_GroupImages.Image = 0;
		adRibbonButton_GroupImages.ImageList = images;
		adRibbonButton_GroupImages.ImageTransparentColor = global::System.Drawing.Color.Transparent;
		adRibbonButton_GroupImages.Ribbons = ADXRibbons.msrPowerPointPresentation;
		adRibbonButton_GroupImages.Size = ADXRibbonXControlSize.Large;
		adRibbonButton_GroupImages.Enabled = false;
		adRibbonButton_GroupImages.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adRibbonButton_GroupImages_OnClick);
		adRibbonButton_GroupImages.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(adRibbonButton_GroupImages_PropertyChanging);

		adRibbonButton_UngroupImages = new ADXRibbonButton(container);
		adRibbonButton_UngroupImages.Caption = StringTable.Get(-715912009);
		adRibbonButton_UngroupImages.Id = StringTable.Get(-715911983) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonButton_UngroupImages.Image = 0;
		adRibbonButton_UngroupImages.ImageList = images;
		adRibbonButton_UngroupImages.ImageTransparentColor = global::System.Drawing.Color.Transparent;
		adRibbonButton_UngroupImages.Ribbons = ADXRibbons.msrPowerPointPresentation;
		adRibbonButton_UngroupImages.Size = ADXRibbonXControlSize.Large;
		adRibbonButton_UngroupImages.Enabled = false;
		adRibbonButton_UngroupImages.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adRibbonButton_UngroupImages_OnClick);
		adRibbonButton_UngroupImages.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(adRibbonButton_UngroupImages_PropertyChanging);

		var adRibbonSeparator = new ADXRibbonSeparator(container);
		adRibbonSeparator.Id = StringTable.Get(-715911952) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonSeparator.Ribbons = ADXRibbons.msrPowerPointPresentation;

		adRibbonDropDown_GroupImagesByImage = new ADXRibbonDropDown(container);
		adRibbonDropDown_GroupImagesByImage.Caption = StringTable.Get(-715912168);
		adRibbonDropDown_GroupImagesByImage.Id = StringTable.Get(-715912146) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonDropDown_GroupImagesByImage.ImageTransparentColor = global::System.Drawing.Color.Transparent;
		adRibbonDropDown_GroupImagesByImage.Ribbons = ADXRibbons.msrPowerPointPresentation;
		// The list is still empty at this point; ApplyToShapes refills the items and sets the
		// index again.
		adRibbonDropDown_GroupImagesByImage.SelectedItemIndex = 0;
		adRibbonDropDown_GroupImagesByImage.OnAction += new ADXRibbonOnActionSelected_EventHandler(adRibbonDropDown_GroupImagesByImage_OnAction);

		var adRibbonGroup = new ADXRibbonGroup(container);
		adRibbonGroup.Caption = StringTable.Get(-715912237);
		adRibbonGroup.Id = StringTable.Get(-715912125) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
		adRibbonGroup.Ribbons = ADXRibbons.msrPowerPointPresentation;
		adRibbonGroup.Controls.Add(adRibbonButton_GroupImages);
		adRibbonGroup.Controls.Add(adRibbonButton_UngroupImages);
		adRibbonGroup.Controls.Add(adRibbonSeparator);
		adRibbonGroup.Controls.Add(adRibbonDropDown_GroupImagesByImage);

		adRibbonTab1 = new ADXRibbonTab(container);
		adRibbonTab1.Caption = StringTable.Get(-715912081);
		// Only a major version of exactly 15 upper-cases the caption, while the image handlers
		// split at below 15 versus 15 and above.
		if (VersionManager.PowerPointMajorVersion == 15)
			adRibbonTab1.Caption = adRibbonTab1.Caption.ToUpperInvariant();

		adRibbonTab1.Context = StringTable.Get(-715912073);
		adRibbonTab1.Controls.Add(adRibbonGroup);
		adRibbonTab1.Id = StringTable.Get(-715911765) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty);
		adRibbonTab1.Ribbons = ADXRibbons.msrPowerPointPresentation;
		// The tab stays hidden until ApplyToShapes finds an active selection.
		adRibbonTab1.Visible = false;
	}

	public void ApplyToShapes(ShapeRange range)
	{
		if (adRibbonTab1 == null) return;

		// The wrapper is disposed at the end of each call. Unlike the click handlers, this method
		// does not release range, which leaves that to its caller.
		using (var wrapper = new ShapeSelection(range))
		{
			if (wrapper.IsActive())
			{
				// With 9 groups the Group button stays enabled, and at 10 it is disabled. Ungroup
				// needs at least 2 groups, so a single group leaves it disabled.
				adRibbonButton_GroupImages.Enabled = wrapper.GetGroups().Count < 10;
				adRibbonButton_UngroupImages.Enabled = wrapper.GetGroups().Count > 1;

				// Walks from the end so that RemoveAt never shifts an item that is still to be
				// visited, and each item is disposed before it leaves the list.
				for (var i = adRibbonDropDown_GroupImagesByImage.Items.Count - 1; i >= 0; i--)
				{
					adRibbonDropDown_GroupImagesByImage.Items[i].Dispose();
					adRibbonDropDown_GroupImagesByImage.Items.RemoveAt(i);
				}

				foreach (var group in wrapper.GetGroups())
				{
					var caption = group.GetCaption();

					// Items follow GetGroups order, which keeps drop-down index equal to group
					// index. An empty caption falls back to a fixed StringTable text.
					var item = new ADXRibbonItem(adRibbonDropDown_GroupImagesByImage.Container)
						{
							Caption = (caption != String.Empty) ? caption : StringTable.Get(-715911755),
							Id = StringTable.Get(-715911741) + Guid.NewGuid().ToString().Replace(StringTable.Get(-715902878), String.Empty),
							ImageTransparentColor = global::System.Drawing.Color.Transparent
						};

					adRibbonDropDown_GroupImagesByImage.Items.Add(item);
				}

				// IndexOf gives -1 when the current group is not in the list.
				adRibbonDropDown_GroupImagesByImage.SelectedItemIndex = wrapper.GetGroups().IndexOf(wrapper.GetCurrentGroup());

				adRibbonTab1.Visible = true;
			}
			else
				adRibbonTab1.Visible = false;
		}
	}

	protected void RaiseActionStarting()
	{
		if (_ActionStarting != null)
			_ActionStarting(this, EventArgs.Empty);
	}

	protected void RaiseActionCompleted()
	{
		if (_ActionCompleted != null)
			_ActionCompleted(this, EventArgs.Empty);
	}

	void adRibbonButton_GroupImages_OnClick(object sender, IRibbonControl control, bool pressed)
	{
		// The selection is read again at click time instead of reusing what ApplyToShapes saw, so
		// the action works on whatever is selected now.
		var range = ShapeSource.GetSelectedShapes();
		if (range != null)
		{
			try
			{
				using (var wrapper = new ShapeSelection(range))
				{
					if (wrapper.IsActive())
					{
						// The events are raised only for an active selection. A null range or an
						// inactive wrapper does nothing and raises neither event.
						RaiseActionStarting();
						try
						{
							wrapper.CreateImageGroup();
						}
						finally
						{
							// Completed fires in finally, so listeners still get it if
							// CreateImageGroup throws.
							RaiseActionCompleted();
						}
					}
				}
			}
			finally
			{
				// This handler owns the range it fetched and releases it on every path, including
				// exceptions from the wrapper.
				ComHelper.ReleaseComObject(range);
			}
		}
	}

	void adRibbonButton_UngroupImages_OnClick(object sender, IRibbonControl control, bool pressed)
	{
		var range = ShapeSource.GetSelectedShapes();
		if (range != null)
		{
			try
			{
				using (var wrapper = new ShapeSelection(range))
				{
					if (wrapper.IsActive())
					{
						RaiseActionStarting();
						try
						{
							wrapper.DeleteImageGroup();
						}
						finally
						{
							RaiseActionCompleted();
						}
					}
				}
			}
			finally
			{
				ComHelper.ReleaseComObject(range);
			}
		}
	}

	/// <summary>
	/// Supplies the image whenever the Image property changes: major versions below 15 get one
	/// picture, and 15 and above get the other.
	/// </summary>
	void adRibbonButton_GroupImages_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
	{
		if (e.PropertyType == ADXRibbonControlPropertyType.Image)
		{
			if (VersionManager.PowerPointMajorVersion < 15)
				e.Value = PropertyValues.Group2007();
			else
				e.Value = PropertyValues.Group2013();
		}
	}

	void adRibbonButton_UngroupImages_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
	{
		if (e.PropertyType == ADXRibbonControlPropertyType.Image)
		{
			if (VersionManager.PowerPointMajorVersion < 15)
				e.Value = PropertyValues.Ungroup2007();
			else
				e.Value = PropertyValues.Ungroup2013();
		}
	}

	void adRibbonDropDown_GroupImagesByImage_OnAction(object sender, IRibbonControl control, string itemId, int index)
	{
		// A negative index means no item is chosen, so nothing is done.
		if (index < 0) return;

		_ = adRibbonDropDown_GroupImagesByImage.Items[index].AsRibbonItem.Caption;

		var range = ShapeSource.GetSelectedShapes();
		if (range != null)
		{
			try
			{
				using (var wrapper = new ShapeSelection(range))
				{
					// Groups are read again from the fresh selection. The Count check skips the
					// action if the list shrank after the drop-down was filled; for example, index
					// 3 with only 3 groups does nothing.
					if (wrapper.IsActive() && (wrapper.GetGroups().Count > index))
					{
						RaiseActionStarting();
						try
						{
							// The index picks the matching group because the items were added in
							// GetGroups order.
							wrapper.SetCurrentGroup(wrapper.GetGroups()[index]);
						}
						finally
						{
							RaiseActionCompleted();
						}
					}
				}
			}
			finally
			{
				ComHelper.ReleaseComObject(range);
			}
		}
	}

	#region Nested type: ShapeSelection

	private sealed partial class ShapeSelection : IDisposable
	{
		/// <summary>
		/// Filled by Initialize from the range and cleared by Terminate when the wrapper is
		/// disposed.
		/// </summary>
		private Shape shape;
		private ShapePair group;
		/// <summary>
		/// Starts as an empty list, so it is never null.
		/// </summary>
		private IList<ShapePair> groups = new List<ShapePair>();

		public ShapeSelection(ShapeRange range)
		{
			Initialize(range);
		}

		public void Dispose()
		{
			Terminate();
		}

		#region Nested type: ShapePair

		internal sealed partial class ShapePair : IDisposable
		{
			/// <summary>
			/// Each ShapePair holds two COM shapes and releases both in Dispose.
			/// </summary>
			private Shape image;
			private Shape title;
			/// <summary>
			/// Read once from the image when the pair is constructed and not refreshed afterwards.
			/// </summary>
			private string caption = String.Empty;

			public ShapePair(Shape image, Shape title)
			{
				SetImage(image);
				SetTitle(title);

				caption = ShapeTagger.GetImageCaption(image);
			}

			/// <summary>
			/// Each shape is set to null after release, so calling Dispose again skips it instead
			/// of releasing it twice.
			/// </summary>
			public void Dispose()
			{
				if (GetImage() != null)
				{
					ComHelper.ReleaseComObject(GetImage());
					SetImage(null);
				}

				if (GetTitle() != null)
				{
					ComHelper.ReleaseComObject(GetTitle());
					SetTitle(null);
				}
			}
		}

		#endregion
	}

	#endregion
}
