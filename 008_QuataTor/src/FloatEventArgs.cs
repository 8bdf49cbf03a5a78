/*
 * Event data that carries one float, set once at construction and read back through GetAmount.
 */
using System;

internal sealed class FloatEventArgs : EventArgs
{
	private float amount;
	
	public FloatEventArgs(float amount)
	{
		SetAmount(amount);
	}
	
	public float GetAmount()
	{
		return amount;
	}
	
	private void SetAmount(float value)
	{
		amount = value;
	}
}
