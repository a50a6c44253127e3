/*
 * Event data carrying the old and new instance of an Instance type, plus an IsCanceled flag that
 * handlers can set.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

public class InstanceChangedEventArgs<T> : EventArgs where T : Instance<T>
{
	public T OldInstance { get; }

	public T NewInstance { get; }

	public bool IsCanceled { get; set; }

	public InstanceChangedEventArgs(T oldInstance, T newInstance)
	{
		OldInstance = oldInstance;
		NewInstance = newInstance;
	}
}
