using System;

// The list of removable drives disk_frmt keeps (head node 0, size 4; nodes: next 0, prev 4,
// the drive's root as a string at 8).
internal partial class Module1
{
	/// <summary>Makes the head node, linked to itself; the size is already 0.</summary>
	internal static unsafe void construct_drive_list(std.DriveList* l)
	{
		void* head = @new(32u);
		*(int*)head = *(int*)((byte*)head + 4) = (int)head;
		*(int*)l = (int)head;
	}

	/// <summary>Destroys the list: each root, each node, then the head.</summary>
	internal static unsafe void destroy_drive_list(std.DriveList* l)
	{
		ListDestroyStrings(l, 32u);
	}

	/// <summary>push_back of a drive's root, count characters long.</summary>
	internal static unsafe void DriveListPushBack(std.DriveList* l, sbyte* root, uint count)
	{
		void* node = @new(32u);
		StringAssign(StringInit((std.basic_string*)((byte*)node + 8)), root, count);
		ListLink(l, (void*)*(int*)l, node);
	}
}
