internal partial class Module1
{
	
	
	/// <summary>
	/// Returns _Where unchanged; no memory is allocated.
	/// </summary>
	internal static unsafe void* @new(uint size, void* _Where, am.__clr_placement_new_t placement)
	{	
		return (_Where);
	}
}
