// PENDING: each block moves to its issue's file.
internal partial class Module1
{
	// issue 11
	internal static unsafe void construct_drive_list(std.DriveList* l) { }
	internal static unsafe void destroy_drive_list(std.DriveList* l) { }
	// issue 9
	internal static unsafe vcnet.CFreqTable* bks(vcnet.CFreqTable* t, int n) { return t; }
	internal static unsafe void bkt(vcnet.CFreqTable* t) { }
	internal static unsafe void bku(vcnet.CFreqTable* t, int a, int b) { }
	internal static unsafe void bkv(vcnet.CFreqTable* t, int a, int b) { }
}
