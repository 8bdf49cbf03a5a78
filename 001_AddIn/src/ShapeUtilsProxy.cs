using System;
using System.Drawing;
using Lantevex.QuataTor.SmartExtension.Interface;
using Microsoft.Office.Interop.PowerPoint;

/// <summary>
/// The shape helpers extensions reach across the remoting boundary: names and text through
/// <see cref="ShapeTextHelper"/>, rotated bounds through <see cref="ShapeRotation"/>.
/// </summary>
internal sealed class ShapeUtilsProxy : MarshalByRefObject, IShapeUtils
{
	public string GetName(ShapeRange shapeRange) => ShapeTextHelper.GetShapeRangeName(shapeRange);

	public string GetText(Shape shape) => ShapeTextHelper.GetShapeText(shape);

	public void SetText(Shape shape, string text) => ShapeTextHelper.SetShapeText(shape, text);

	public RectangleF GetRotatedBounds(Shape shape) => ShapeRotation.GetShapeBounds(shape);

	public void SetRotatedBounds(Shape shape, RectangleF rotatedBounds) => ShapeRotation.ApplyBounds(shape, rotatedBounds);

	/// <summary>
	/// A null lease keeps the proxy alive for as long as the add-in's extension app holds it.
	/// </summary>
	public override object InitializeLifetimeService()
	{
		return null;
	}
}
