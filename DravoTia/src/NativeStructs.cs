/*
 * Declares sequential-layout structs that mirror native C structs so they can be marshalled to and
 * from DLLAPI calls. Field order and types must match the native definitions exactly, because
 * reordering or retyping a field shifts every later offset. Most handler structs end in an mError
 * field that the native side sets, and the wrappers treat a nonzero value there as failure.
 */
using System.Runtime.InteropServices;


#region  C-struct objects
[StructLayout( LayoutKind.Sequential )]
public struct NOHandler
{
	public System.IntPtr mPackage;
	public uint mID;
	public uint mType;
	/// <summary>
	/// The wrapper classes read this after each call and throw NOException when it is nonzero.
	/// </summary>
	public uint mError;
}


[StructLayout( LayoutKind.Sequential )]
public struct NOProgressReporterHandler
{
	/// <summary>
	/// Both members are raw pointers, so this struct carries only addresses.
	/// </summary>
	public System.IntPtr mFunction;
	public System.IntPtr mHandler;
}


[StructLayout( LayoutKind.Sequential )]
public struct NOVectorHandler
{
	public System.IntPtr mPackage;
	public System.IntPtr mPtr;
	public uint mError;
}


[StructLayout( LayoutKind.Sequential )]
public struct NOVoidHandler
{
	public System.IntPtr mPtr;
	public uint mError;
}


[StructLayout( LayoutKind.Sequential )]
public struct NOXHandler
{
	public System.IntPtr mDoc;
	public uint mType;
	public uint mCursor;
	public uint mError;
}


[StructLayout( LayoutKind.Sequential )]
public struct UInt32Rect
{
	/// <summary>
	/// The fields run top, left, bottom, right, and that order must match the native layout.
	/// </summary>
	public uint mTop;
	public uint mLeft;
	public uint mBottom;
	public uint mRight;
}


[StructLayout( LayoutKind.Sequential )]
public struct UInt32RectC
{
	public uint mTop;
	public uint mLeft;
	public uint mBottom;
	public uint mRight;
}


[StructLayout( LayoutKind.Sequential )]
public struct doubleRect
{
	public double mTop;
	public double mLeft;
	public double mBottom;
	public double mRight;
}


[StructLayout( LayoutKind.Sequential )]
public struct doubleRectC
{
	public double mTop;
	public double mLeft;
	public double mBottom;
	public double mRight;
}

#endregion C-struct objects
