// PENDING: each block moves to its issue's file.
internal partial class Module1
{
	// issue 8
	internal static unsafe bool btn(CSessParse* e, sbyte* c) { return false; }
}
