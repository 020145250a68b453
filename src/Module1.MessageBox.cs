internal partial class Module1
{
	
	
	/// <summary>
	/// Placement form: returns _Where unchanged and allocates nothing; size is ignored.
	/// </summary>
	internal static unsafe void* @new(uint size, void* _Where, f.__clr_placement_new_t placement)
	{	
		return (_Where);
	}

	
	
	internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
	{	
		return (MessageBoxA(hWnd, lpText, lpCaption, uType));
	}
}
