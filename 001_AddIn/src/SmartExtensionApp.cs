/*
 * Gives smart extension code the `IApp` view of the add-in. It is a `MarshalByRefObject` with no
 * lease, so it can be called through remoting. Shape queries go to `PowerPointHelper`, and turning
 * smart resize on or off goes to the `EventBridge` passed in.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.Remoting.Lifetime;
using Lantevex.QuataTor.SmartExtension.Interface;
using System.Runtime.Remoting;

internal sealed class SmartExtensionApp : MarshalByRefObject, IDisposable, IApp
{
	private EventBridge eventBridge;
	private AppLogger logger = new AppLogger();

	private IShapeUtils shapeUtils = new ShapeUtilsProxy();

	#region Constructor

	public SmartExtensionApp(EventBridge bridge)
	{
		if (bridge == null)
		{
			throw new ArgumentNullException(StringResolver.ResolveString(-1104245141));
		}
		this.eventBridge = bridge;
	}
	#endregion

	#region IApp Members

	public ILogger Logger
	{
		get
		{
			return logger;
		}
	}

	public ShapeRange SelectedShapes
	{
		get
		{
			// A range is returned only when exactly one shape is selected; with no selection or
			// several shapes the result is null.
			ShapeRange oShapeRange = PowerPointHelper.GetSelectedShapes();
			if (object.ReferenceEquals(oShapeRange, null) == false && oShapeRange.Count == 1)
			{
				return oShapeRange;
			}
			return null;
		}
	}

	public Shapes Shapes
	{
		get
		{
			return PowerPointHelper.GetActiveSlideShapes();
		}
	}

	public IShapeUtils ShapeUtils
	{
		get
		{
			return shapeUtils;
		}
	}

	public bool SmartResizeEnabled
	{
		get
		{
			return this.eventBridge.IsRunning();
		}
		set
		{
			this.eventBridge.SetRunning(value);
		}
	}
	#endregion

	#region MarshalByRefObject Members

	/// <summary>
	/// A null lease makes the remoted object live until it is disconnected in `Dispose`.
	/// </summary>
	public override object InitializeLifetimeService()
	{
		// Return null to avoid remoting object lease
		return null;
	}
	#endregion

	#region IDisposable Members

	public void Dispose()
	{
		if (object.ReferenceEquals(logger, null) == false)
		{
			logger.Dispose();
			logger = null;
		}
		// Disconnecting ends remote access; the bridge is not disposed here.
		RemotingServices.Disconnect(this);
	}
	#endregion
}
