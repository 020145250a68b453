// PENDING: each block moves to its issue's file.
internal partial class Module1
{
	// issue 11
	internal static unsafe void construct_drive_list(std.DriveList* l) { }
	internal static unsafe void destroy_drive_list(std.DriveList* l) { }
	// issue 8
	internal static unsafe bool btn(CSessParse* e, sbyte* c) { return false; }
}
