using System;

// The lists (head node at 0, size at 4; nodes: next 0, prev 4, value 8) and the vectors
// (first 0, last 4, end 8) whose other halves Module1.cs, Module1.Containers.cs and Module1.WavAndStartup.cs hold.
internal partial class Module1
{
	/// <summary>Links a new node before where and counts it.</summary>
	private static unsafe void ListLink(void* list, void* where, void* node)
	{
		int prev = *(int*)((byte*)where + 4);
		*(int*)node = (int)where;
		*(int*)((byte*)node + 4) = prev;
		*(int*)prev = (int)node;
		*(int*)((byte*)where + 4) = (int)node;
		*(int*)((byte*)list + 4) += 1;
	}

	/// <summary>Frees every node but the head, whose size is node_size, and leaves the list empty.</summary>
	private static unsafe void ListFreeNodes(void* head, uint node_size)
	{
		int node = *(int*)head;
		while (node != (int)head)
		{
			int next = *(int*)node;
			delete((void*)node, node_size);
			node = next;
		}
		*(int*)head = *(int*)((byte*)head + 4) = (int)head;
	}

	/// <summary>insert(where, value) into the list of results.</summary>
	internal static unsafe void ResultsListInsert(std.results_list* e, std.results_list_node* where, msgs.results_response* val)
	{
		if (ResultsListSize(e) >= ResultsListMaxSize(e))
			ThrowLengthError();
		std.results_list_node* node = ResultsListAllocatorAllocate((std.results_list_allocator*)e, 1u);
		*(msgs.results_response*)((byte*)node + 8) = *val;
		ListLink(e, where, node);
	}

	/// <summary>Frees the nodes of the list of results, not its head.</summary>
	internal static unsafe void ResultsListFreeNonHead(std.results_list_allocator* e, std.results_list_node* head)
	{
		ListFreeNodes(head, 364u);
		*(int*)((byte*)e + 4) = 0;
	}

	/// <summary>Frees the nodes of the list of band results, not its head.</summary>
	internal static unsafe void BpResultsListFreeNonHead(std.bp_results_list_allocator* e, std.bp_results_list_node* head)
	{
		ListFreeNodes(head, 176u);
		*(int*)((byte*)e + 4) = 0;
	}

	/// <summary>insert(where, value) into the list of time zones: the name is copied, then the zone.</summary>
	internal static unsafe void ZoneListInsert(std.zone_list* e, std.zone_list_node* where, regTimeZones* val)
	{
		if (ZoneListSize(e) >= ZoneListMaxSize(e))
			ThrowLengthError();
		std.zone_list_node* node = ZoneListAllocatorAllocate((std.zone_list_allocator*)e, 1u);
		regTimeZones* copy = (regTimeZones*)((byte*)node + 8);
		StringCopyAssign(StringInit(&copy->display), &val->display, default(std.false_type));
		copy->tzi = val->tzi;
		ListLink(e, where, node);
	}

	/// <summary>Destroys a list whose values start with a string: each string, each node, then the head.</summary>
	internal static unsafe void ListDestroyStrings(void* list, uint node_size)
	{
		int head = *(int*)list;
		for (int node = *(int*)head; node != head; node = *(int*)node)
			StringDestroy((std.basic_string*)(node + 8));
		ListFreeNodes((void*)head, node_size);
		delete((void*)head, node_size);
		*(int*)list = 0;
		*(int*)((byte*)list + 4) = 0;
	}

	/// <summary>Destroys the list of time zones.</summary>
	internal static unsafe void ZoneListTidy(std.zone_list* e)
	{
		ListDestroyStrings(e, 204u);
	}

	/// <summary>Moves a float vector into new storage of the given capacity.</summary>
	private static unsafe void FloatVectorReallocate(std.float_vector* self, uint capacity)
	{
		uint size = (uint)(self->_Mypair._Myval2._Mylast - self->_Mypair._Myval2._Myfirst);
		float* storage = AllocateFloats(GetAllocatorRef(self), capacity);
		UninitializedMove(self->_Mypair._Myval2._Myfirst, self->_Mypair._Myval2._Mylast, storage, GetAllocatorRef(self));
		delete(self->_Mypair._Myval2._Myfirst);
		self->_Mypair._Myval2._Myfirst = storage;
		self->_Mypair._Myval2._Mylast = storage + size;
		self->_Mypair._Myval2._Myend = storage + capacity;
	}

	/// <summary>push_back on a vector of floats.</summary>
	internal static unsafe void FloatVectorPushBack(std.float_vector* self, float* _Val)
	{
		FloatVectorEmplaceBack(self, _Val);
	}

	/// <summary>emplace_back on a vector of floats; the value is read before any reallocation moves it.</summary>
	internal static unsafe void FloatVectorEmplaceBack(std.float_vector* self, float* _Val)
	{
		float value = *_Val;
		if (self->_Mypair._Myval2._Mylast == self->_Mypair._Myval2._Myend)
		{
			uint size = (uint)(self->_Mypair._Myval2._Mylast - self->_Mypair._Myval2._Myfirst);
			if (size == VectorMaxSize(self))
				ThrowLengthError();
			FloatVectorReallocate(self, CalculateGrowth(self, size + 1));
		}
		float* last = self->_Mypair._Myval2._Mylast;
		ConstructCopy(GetAllocatorRef(self), last, &value);
		self->_Mypair._Myval2._Mylast = last + 1;
	}

	/// <summary>Frees a vector of floats and leaves it empty.</summary>
	internal static unsafe void FloatVectorTidy(std.float_vector* self)
	{
		delete(self->_Mypair._Myval2._Myfirst);
		VectorInit(self);
	}

	/// <summary>Moves a vector of ints into new storage of the given capacity.</summary>
	internal static unsafe void IntVectorReallocate(std.int_vector* e, uint capacity)
	{
		uint size = IntVectorSize(e);
		int* storage = IntAllocatorAllocate(IntVectorGetAllocatorRef(e), capacity);
		UninitializedMoveInts((int*)*(int*)e, (int*)*(int*)((byte*)e + 4), storage, IntVectorGetAllocatorRef(e));
		delete((void*)*(int*)e);
		*(int*)e = (int)storage;
		*(int*)((byte*)e + 4) = (int)(storage + size);
		*(int*)((byte*)e + 8) = (int)(storage + capacity);
	}

	/// <summary>push_back on a vector of ints.</summary>
	internal static unsafe void IntVectorEmplaceBack(std.int_vector* e, int* _Val)
	{
		int value = *_Val;
		uint size = IntVectorSize(e);
		if (size == IntVectorCapacity(e))
		{
			if (size == IntVectorMaxSize(e))
				ThrowLengthError();
			IntVectorReallocate(e, IntVectorCalculateGrowth(e, size + 1));
		}
		int* last = (int*)*(int*)((byte*)e + 4);
		IntAllocatorConstruct(IntVectorGetAllocatorRef(e), last, &value);
		*(int*)((byte*)e + 4) = (int)(last + 1);
	}

	/// <summary>Frees a vector of ints and leaves it empty.</summary>
	internal static unsafe void IntVectorTidy(std.int_vector* e)
	{
		delete((void*)*(int*)e);
		IntVectorConstruct(e);
	}
}
