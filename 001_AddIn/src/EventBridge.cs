/*
 * Keeps selected groups at a minimum size and keeps their children in place while the user resizes
 * them. Each selection change rebuilds `nodes` under `syncRoot`, taking only groups whose cached
 * `GroupShapeData` has fixed size turned on. Once started, a background thread sends a check to
 * the UI thread about every 100 ms. The check compares each group's live bounds with the bounds
 * recorded in its `ShapeNode`. When a group's size has changed, it enlarges the group to its saved
 * minimum, places each anchored child again, adds an undo entry and records the new bounds. A drop
 * in the undo list count below `lastItemCount` is treated as an undo, so the bounds are only
 * recorded again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.SmartExtension;
using Lantevex.QuataTor.SmartExtension.Interface.SmartResize;
using Lantevex.QuataTor.Common.Utilities;
using AddinExpress.MSO;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

sealed class EventBridge : IDisposable
{
	#region Private Declarations

	/// <summary>
	/// Guards `nodes` between the UI-thread check, `ClearItems` and `UpdateSelection`.
	/// </summary>
	private readonly Object syncRoot = new Object();
	/// <summary>
	/// Taken from the constructing thread; `RunLoop` sends every check to it, and while it is null
	/// the loop only sleeps.
	/// </summary>
	private SynchronizationContext syncContext;
	private ADXPowerPointAppEvents appEvents;
	private ShapeItemCache itemCache;
	/// <summary>
	/// Read by the loop on each pass; `SetRunning` changes it under its `LockToken`, so only a real
	/// on/off change starts or stops anything.
	/// </summary>
	private Lantevex.QuataTor.Common.Utilities.SynchronizedValue<bool> isRunning = new Lantevex.QuataTor.Common.Utilities.SynchronizedValue<bool>(false);
	/// <summary>
	/// Tracked groups with their recorded bounds; each node keeps its COM shape until `ClearItems`
	/// disposes it.
	/// </summary>
	private List<ShapeNode> nodes = new List<ShapeNode>();
	/// <summary>
	/// Undo list count at the last selection change or check; a lower count on a later check means
	/// the size change came from an undo.
	/// </summary>
	private int lastItemCount = 0;

	#endregion

	#region Constructor

	/// <summary>
	/// Throws `ArgumentNullException` when either argument is null. It must run on PowerPoint's UI
	/// thread, because that thread's context is captured here.
	/// </summary>
	public EventBridge(ADXPowerPointAppEvents oPPApp, ShapeItemCache oManager)
	{
		if (oPPApp == null)
		{
			throw new ArgumentNullException(StringResolver.ResolveString(-1104234527));
		}

		if (oManager == null)
		{
			throw new ArgumentNullException(StringResolver.ResolveString(-1104245370));
		}
		appEvents = oPPApp;
		itemCache = oManager;

		// Force creation of sync context
		new System.Windows.Forms.Control().Dispose();
		// Creating a WinForms control installs a WinForms synchronization context on a thread that
		// has none, so `Current` is not null here on a UI thread.
		syncContext = SynchronizationContext.Current;

		//--- Event handlers ---
		oPPApp.WindowSelectionChange += new ADXHostActiveObject_EventHandler(OnWindowSelectionChange);
	}
	#endregion

	#region Public Methods

	public bool IsRunning()
	{
		return isRunning.Value;
	}

	/// <summary>
	/// A call that repeats the current state returns at once. Enabling loads the current selection
	/// before the thread starts, so the first check has nodes to compare. Disabling only clears the
	/// nodes, and the loop ends the next time it reads `isRunning`.
	/// </summary>
	public void SetRunning(bool enabled)
	{
		lock (isRunning.LockToken)
		{
			if (isRunning.Value == enabled)
			{
				return;
			}

			isRunning.Value = enabled;
		}

		if (enabled)
		{
			LoadSelection();
			Thread oThread = new Thread(new ThreadStart(RunLoop));
			oThread.IsBackground = true;
			oThread.Start();
		}
		else
		{
			ClearItems();
		}
	}

	public void Start()
	{
		SetRunning(true);
	}

	public void Stop()
	{
		SetRunning(false);
	}

	public void Restart()
	{
		Stop();
		Start();
	}

	/// <summary>
	/// Opens the smart resize settings of the one selected group and saves what the dialog returns
	/// with OK; the selection is then tracked again with the new settings.
	/// </summary>
	public void ShowSmartConfiguration()
	{
		PowerPoint.ShapeRange oRange = PowerPointHelper.GetSelectedShapes();
		if (oRange == null)
		{
			return;
		}
		try
		{
			// Settings apply only to a single selected group; any other selection returns without
			// a dialog.
			if (oRange.Count != 1 || oRange.Type != MsoShapeType.msoGroup)
			{
				return;
			}
			PowerPoint.Shape oShape = oRange[1];
			try
			{
				// When nothing is cached for the group, a new default object fills the dialog.
				GroupShapeData oData = itemCache.GetGroupItem(oShape) ?? new GroupShapeData();
				using (var oForm = new Lantevex.QuataTor.UI.SmartExtension.SmartResize.SmartResizeShapeGroupSettingsForm())
				{
					oForm.IsSmartResizeEnabled = oData.IsSizeFixed();
					oForm.MinWidth = oData.GetSavedSize().Width;
					oForm.MinHeight = oData.GetSavedSize().Height;
					if (oForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					{
						return;
					}
					oData.SetSizeFixed(oForm.IsSmartResizeEnabled);
					oData.SetSavedSize(new SizeF(oForm.MinWidth, oForm.MinHeight));
				}
				// Reached only after OK, because Cancel returns from inside the `using` block; the
				// `finally` blocks still release both COM objects.
				oData.SaveToShape(oShape);
			}
			finally
			{
				ComHelper.ReleaseComObject(oShape);
			}
		}
		finally
		{
			ComHelper.ReleaseComObject(oRange);
		}
		// Rebuilding the tracked nodes makes the new setting take effect at once, so a group whose
		// fixed size is turned off drops out of tracking.
		LoadSelection();
	}
	#endregion

	#region Private Methods

	private void UpdateItems(BoundsFlags flags)
	{
		foreach (ShapeNode oItem in nodes)
		{
			UpdateItem(oItem, flags);
		}
	}

	/// <summary>
	/// Copies the live shape values into the node's recorded bounds. Location copies Left/Top and
	/// Size copies Width/Height. The same flags are applied to every descendant, and zero flags
	/// change nothing.
	/// </summary>
	private static void UpdateItem(ShapeNode oItem, BoundsFlags flags)
	{
		if (flags == 0)
		{
			return;
		}

		if (Utils.HasFlag(flags, BoundsFlags.Location))
		{
			oItem.SetLeft(oItem.GetShape().Left);
			oItem.SetTop(oItem.GetShape().Top);
		}

		if (Utils.HasFlag(flags, BoundsFlags.Size))
		{
			oItem.SetWidth(oItem.GetShape().Width);
			oItem.SetHeight(oItem.GetShape().Height);
		}

		foreach (ShapeNode oChildItem in oItem.GetChildren())
		{
			UpdateItem(oChildItem, flags);
		}
	}

	private void RunLoop()
	{
		while (isRunning.Value)
		{
			// The callback runs inside a closure, so it writes to this local and the background
			// thread does not read it.
			BoundsFlags oNotify = BoundsFlags.None;
			if (syncContext != null)
			{
				SendOrPostCallback oCallback = new SendOrPostCallback(delegate
				{
					lock (syncRoot)
					{
						try
						{
							foreach (ShapeNode oSelectionItem in nodes)
							{
								try
								{
									if (oSelectionItem.GetShape().Width != oSelectionItem.GetWidth() ||
										oSelectionItem.GetShape().Height != oSelectionItem.GetHeight()
										)
									{
										// Example: `lastItemCount` is 12 and the undo list now
										// holds 11, so an undo changed the size; the bounds are
										// recorded again and nothing is resized.
										if (PowerPointHelper.GetUndoListCount() < lastItemCount)
										{
											oNotify = BoundsFlags.Location | BoundsFlags.Size;
											break;
										}

										if (oSelectionItem.GetShape().Rotation % 360 != 0)
										{
											// с поворотом нельзя ничего умного делать
											oNotify = BoundsFlags.Location | BoundsFlags.Size;
											break;
										}

											// Children that were hidden before are collected here
											// and hidden again once the group is shown.
											IList<PowerPoint.Shape> oHiddenShapes = new List<PowerPoint.Shape>();
											foreach (ShapeNode oChild in oSelectionItem.GetChildren())
											{
												if (oChild.GetShape().Visible == MsoTriState.msoFalse)
												{
													oHiddenShapes.Add(oChild.GetShape());
												}
											}

											oSelectionItem.GetShape().Visible = MsoTriState.msoFalse;
											foreach (ShapeNode oChild in oSelectionItem.GetChildren())
											{
												// Each direct child is placed again from the group's
												// recorded and live bounds; `ResizeChild` also
												// enlarges the group to its saved minimum.
												ResizeChild(oChild);
											}
											
											oSelectionItem.GetShape().Width = oSelectionItem.GetShape().Width;
											oSelectionItem.GetShape().Visible = MsoTriState.msoTrue;

											foreach (PowerPoint.Shape oShape in oHiddenShapes)
											{
												oShape.Visible = MsoTriState.msoFalse;
											}

											// Selects the group alone, replacing the current
											// selection.
											oSelectionItem.GetShape().Select(MsoTriState.msoFalse);

										// записываем только один раз
										PowerPointHelper.InvokePresentationMethod(Strings.SmartResizeUndoItem);

											// The relayout moved shapes, so every node's location
											// and size are recorded again. Unlike the undo and
											// rotation cases, the loop goes on to the next group.
											oNotify = BoundsFlags.Location | BoundsFlags.Size;
									}
									else if (oSelectionItem.GetShape().Top != oSelectionItem.GetTop() ||
										oSelectionItem.GetShape().Left != oSelectionItem.GetLeft())
									{
										oNotify = BoundsFlags.Location;
									}
								}
								catch (COMException ex)
								{
									if (ex.ErrorCode != -2147417846)
									{
										String sError = String.Format(StringResolver.ResolveString(-1104234806), ex.ErrorCode);
										if (!ex.Message.StartsWith(StringResolver.ResolveString(-1104234654)))
										{
											Lantevex.QuataTor.Common.Utilities.Logging.Logger.Warn(sError, ex);
										}
										else
										{
											Lantevex.QuataTor.Common.Utilities.Logging.Logger.Verbose(sError, ex);
										}
										oNotify = BoundsFlags.Location | BoundsFlags.Size;
									}
									break;
								}
							}

							if (oNotify != 0)
							{
								UpdateItems(oNotify);
							}
                            // The undo count is refreshed only while something is tracked, so an
                            // empty selection keeps the count taken at the last selection change.
                            if(nodes.Count > 0)
                            {
							    lastItemCount = PowerPointHelper.GetUndoListCount();
                            }
						}
						catch (Exception oError)
						{
							COMException oComError = oError as COMException;
							if (oComError != null)
							{
								String sError = String.Format(StringResolver.ResolveString(-1104234806), oComError.ErrorCode);
								if (oError.Message != StringResolver.ResolveString(-1104234644))
								{
									Lantevex.QuataTor.Common.Utilities.Logging.Logger.Warn(sError, oError);
								}
								else
								{
									Lantevex.QuataTor.Common.Utilities.Logging.Logger.Verbose(sError, oError);
								}
							}
							else
							{
								Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104234714), oError);
							}
						}
					}
				});
				// `Send` blocks this background thread until the UI thread has finished the check,
				// so checks never overlap.
				syncContext.Send(oCallback, null);
			}
			Thread.Sleep(100);
		}
	}

	/// <summary>
	/// Returns at once for a node without a parent. First, when the parent has `GroupShapeData` and
	/// is now smaller than its saved size, the parent is enlarged to that size. Then, when the
	/// child has anchors, the child's bounds are computed from the parent's recorded and live
	/// bounds, and its own children are handled the same way. A child without anchors is left as
	/// PowerPoint scaled it, and its children are not visited.
	/// </summary>
	private void ResizeChild(ShapeNode oItem)
	{
		if (oItem.GetParent() == null)
		{
			return;
		}
		
		GroupShapeData oShapeResize = itemCache.GetGroupItem(oItem.GetParent().GetShape());
		if (oShapeResize != null)
		{
			if (oItem.GetParent().GetShape().Width < oShapeResize.GetSavedSize().Width)
			{
				// The shift is the minimum's extra width times the share of the width change that
				// came from the left edge. Example: recorded Left 100, Width 200; live Left 150,
				// Width 150; minimum 180. Then 50/50 = 1, the shift is 30, and the result is Left
				// 120, Width 180, so the right edge stays at 300. When the recorded and live
				// widths are equal the division is skipped and only the width is set.
				if (oItem.GetParent().GetWidth() - oItem.GetParent().GetShape().Width != 0)
				{
					oItem.GetParent().GetShape().Left -= (oShapeResize.GetSavedSize().Width - oItem.GetParent().GetShape().Width) * ((oItem.GetParent().GetShape().Left - oItem.GetParent().GetLeft()) / (oItem.GetParent().GetWidth() - oItem.GetParent().GetShape().Width));
				}
				// After the first child has enlarged the parent, this test fails for every later
				// sibling, so the parent is enlarged once.
				oItem.GetParent().GetShape().Width = oShapeResize.GetSavedSize().Width;
			}

			if (oItem.GetParent().GetShape().Height < oShapeResize.GetSavedSize().Height)
			{
				if (oItem.GetParent().GetHeight() - oItem.GetParent().GetShape().Height != 0)
				{
					oItem.GetParent().GetShape().Top -= (oShapeResize.GetSavedSize().Height - oItem.GetParent().GetShape().Height) * ((oItem.GetParent().GetShape().Top - oItem.GetParent().GetTop()) / (oItem.GetParent().GetHeight() - oItem.GetParent().GetShape().Height));
				}
				oItem.GetParent().GetShape().Height = oShapeResize.GetSavedSize().Height;
			}
		}

		PlainShapeItem oShapeAnchors = itemCache.GetPlainItem(oItem.GetShape());
		if (oShapeAnchors != null)
		{
			// Aspect lock is cleared for the move so width and height can be set separately; it is
			// restored after the bounds are applied.
			MsoTriState oRatio = oItem.GetShape().LockAspectRatio;
			if (oRatio == MsoTriState.msoTrue)
			{
				oItem.GetShape().LockAspectRatio = MsoTriState.msoFalse;
			}

			RectangleF oSource = ShapeRotation.GetShapeBounds(oItem.GetShape());
			// `oSource` is the child as PowerPoint scaled it with the group; `oOldSource` is its
			// recorded bounds, turned by its current rotation.
			RectangleF oOldSource = ShapeRotation.GetRotatedBounds(oItem.GetBounds(), oItem.GetShape().Rotation);
			RectangleF oDestination = oSource;

			switch (oShapeAnchors.GetAnchors().Left)
			{
				case ShapeAnchor.Absolute:
					// Absolute on the left keeps the left-edge distance to the parent's left edge.
					oDestination.X = oItem.GetParent().GetShape().Left + (oOldSource.Left - oItem.GetParent().GetLeft());
					break;
				case ShapeAnchor.None:
					// With no left anchor, the right anchor picks X and the old width is kept.
					// Absolute keeps the gap to the parent's right edge: with parent width 200→300
					// and child old Left 150, X = 300 − (200 − 150) = 250. Relative keeps the
					// scaled right edge. None keeps the scaled center. A Relative left anchor
					// leaves X as scaled.
					switch (oShapeAnchors.GetAnchors().Right)
					{
						case ShapeAnchor.Absolute:
							oDestination.X = oItem.GetParent().GetShape().Left + oItem.GetParent().GetShape().Width - (oItem.GetParent().GetLeft() + oItem.GetParent().GetWidth() - oOldSource.Left);
							break;
						case ShapeAnchor.Relative:
							oDestination.X += (oDestination.Width - oOldSource.Width);
							break;
						case ShapeAnchor.None:
							oDestination.X += (oDestination.Width - oOldSource.Width) / 2f;
							break;
					}
					oDestination.Width = oOldSource.Width;
					break;
			}

			switch (oShapeAnchors.GetAnchors().Top)
			{
				case ShapeAnchor.Absolute:
					oDestination.Y = oItem.GetParent().GetShape().Top + (oOldSource.Top - oItem.GetParent().GetTop());
					break;
				case ShapeAnchor.None:
					switch (oShapeAnchors.GetAnchors().Bottom)
					{
						case ShapeAnchor.Absolute:
							oDestination.Y = oItem.GetParent().GetShape().Top + oItem.GetParent().GetShape().Height - (oItem.GetParent().GetTop() + oItem.GetParent().GetHeight() - oOldSource.Top);
							break;
						case ShapeAnchor.Relative:
							oDestination.Y += (oDestination.Height - oOldSource.Height);
							break;
						case ShapeAnchor.None:
							oDestination.Y += (oDestination.Height - oOldSource.Height) / 2f;
							break;
					}
					oDestination.Height = oOldSource.Height;
					break;
			}

			switch (oShapeAnchors.GetAnchors().Right)
			{
				case ShapeAnchor.Absolute:
					// Keeps the gap between the child's right edge and the parent's right edge.
					// Example: parent Left 0, width 200→300; child Left 20, Width 160 with left
					// and right Absolute gives X 20 and width 300 − 20 − 20 = 260.
					oDestination.Width = oItem.GetParent().GetShape().Left + oItem.GetParent().GetShape().Width - oItem.GetParent().GetLeft() - (oItem.GetParent().GetWidth() - (oOldSource.Left + oOldSource.Width)) - oDestination.X;
					break;
				case ShapeAnchor.None:
					oDestination.Width = oOldSource.Width;
					break;
			}

			switch (oShapeAnchors.GetAnchors().Bottom)
			{
				case ShapeAnchor.Absolute:
					oDestination.Height = oItem.GetParent().GetShape().Top + oItem.GetParent().GetShape().Height - oItem.GetParent().GetTop() - (oItem.GetParent().GetHeight() - (oOldSource.Top + oOldSource.Height)) - oDestination.Y;
					break;
				case ShapeAnchor.None:
					oDestination.Height = oOldSource.Height;
					break;
			}

			//--- Resize ---
			if (oItem.GetShape().Width != oItem.GetWidth())
			{
				oItem.GetShape().Width = oItem.GetWidth();
			}

			if (oItem.GetShape().Height != oItem.GetHeight())
			{
				oItem.GetShape().Height = oItem.GetHeight();
			}

			// The computed destination is applied by `ShapeRotation.ApplyBounds`, which takes
			// rotation into account in the same way as the two bounds read above.
			ShapeRotation.ApplyBounds(oItem.GetShape(), oDestination);

			if (oRatio == MsoTriState.msoTrue)
			{
				oItem.GetShape().LockAspectRatio = oRatio;
			}

			foreach (ShapeNode oChildItem in oItem.GetChildren())
			{
				ResizeChild(oChildItem);
			}
		}
	}

	/// <summary>
	/// A failure to read the selection is logged and treated as no selection, which still clears
	/// the tracked nodes; the Selection is released afterwards.
	/// </summary>
	private void LoadSelection()
	{
		PowerPoint.Selection oSelection = null;
		try
		{
			oSelection = PowerPointHelper.GetSelection();
		}
		catch (Exception ex)
		{
			Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104234504), ex);
		}

		try
		{
			UpdateSelection(oSelection);
		}
		finally
		{
			if (oSelection != null)
			{
				ComHelper.ReleaseComObject(oSelection);
			}
		}
	}

	/// <summary>
	/// Always clears first, then tracks shapes only for a shape selection in a presentation that is
	/// not marked final. The child range is used when the selection is inside a group. Shapes that
	/// get a node keep their COM reference (`bDispose` false); all others are released at once.
	/// Errors are logged and the lock is always released.
	/// </summary>
	private void UpdateSelection(PowerPoint.Selection oSelection)
	{
		object oLock;
		Monitor.Enter(oLock = syncRoot);
		try
		{
			ClearItems();

			if (oSelection != null 
				&& oSelection.Type == PowerPoint.PpSelectionType.ppSelectionShapes 
				&& PowerPointHelper.IsActivePresentationFinal() == false)
			{
				PowerPoint.ShapeRange oMultiSelection = null;
				if (oSelection.HasChildShapeRange)
				{
					oMultiSelection = oSelection.ChildShapeRange;
				}
				else
				{
					oMultiSelection = oSelection.ShapeRange;
				}

				if (oMultiSelection != null)
				{
					try
					{
						for (Int32 iShape = 1; iShape <= oMultiSelection.Count; iShape++)
						{
							PowerPoint.Shape oShape = oMultiSelection[iShape];
							Boolean bDispose = true;
							try
							{
								GroupShapeData oShapeResize = itemCache.GetGroupItem(oShape);
								if (oShapeResize != null && oShapeResize.IsSizeFixed())
								{
									nodes.Add(ShapeNode.FromShape(oShape));
									bDispose = false;
								}
							}
							finally
							{
								if (bDispose)
								{
									ComHelper.ReleaseComObject(oShape);
								}
							}
						}
					}
					finally
					{
						ComHelper.ReleaseComObject(oMultiSelection);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104234531), ex);
		}
		finally
		{
			Monitor.Exit(oLock);
		}
	}

	/// <summary>
	/// Disposes every node before clearing the list, which releases the COM shapes they hold. It
	/// takes `syncRoot` again, which works when called inside `UpdateSelection` because Monitor
	/// locks are reentrant.
	/// </summary>
	private void ClearItems()
	{
		lock (syncRoot)
		{
			foreach (ShapeNode oItem in nodes)
			{
				oItem.Dispose();
			}
			nodes.Clear();
		}
	}

	#endregion

	#region EventHandlers

	private void OnWindowSelectionChange(object Sender, object Selection)
	{
		// The undo count is taken before tracking starts, so the next check compares against the
		// count at selection time.
		lastItemCount = PowerPointHelper.GetUndoListCount();
		UpdateSelection(Selection as PowerPoint.Selection);
	}
	#endregion

	#region IDisposable Members

	/// <summary>
	/// Unsubscribes first so no selection change rebuilds nodes after this point; `Stop` then
	/// clears the nodes and lets the loop end.
	/// </summary>
	public void Dispose()
	{
		// Event handlers
		appEvents.WindowSelectionChange -= new ADXHostActiveObject_EventHandler(OnWindowSelectionChange);

		Stop();
	}
	#endregion
}
