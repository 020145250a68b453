/*
 * Provides helpers that tie unmanaged buffers to IDisposable objects. UnicodeStringMarshaler
 * copies a managed string into HGlobal memory, hands the pointer to the caller, and frees it on
 * Dispose. NativePointerHandle frees its native char array on Dispose. marshal_context keeps a
 * list of such objects and disposes each disposable entry when it is disposed. Static
 * _Needs_Context flags mark which node types require a context.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal class context_node_base
	{
		/// <summary>
		/// PlainContextNode and PassThroughContextNode declare their own static field of this name,
		/// which hides this one, so the value read depends on the type named.
		/// </summary>
		public static bool _Needs_Context = true;
	}

	internal class NativePointerHandle : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void release_ptr()
		{
			Module1.delete_array((void*)this._ptr);
			GC.KeepAlive(this);
		}

		private unsafe void finalize_ptr()
		{
			Module1.delete_array((void*)this._ptr);
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			// Both paths release _ptr through delete_array.
			if (disposing)
			{
				Module1.delete_array((void*)this._ptr);
				GC.KeepAlive(this);
			}
			else
			{
				this.finalize_ptr();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	internal class UnicodeStringMarshaler : context_node_base, IDisposable
	{
		System.IntPtr _ip;

		public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
		{
			// The copy is UTF-16 with a terminating null, and the caller's pointer stays valid
			// until this object is disposed.
			System.IntPtr intPtr = Marshal.StringToHGlobalUni(_from_object);
			this._ip = intPtr;
			*_to_object = (char*)this._ip.ToPointer();
			GC.KeepAlive(this);
		}

		private void release_buffer()
		{
			this.free_buffer();
		}

		private void free_buffer()
		{
			// The Zero guard covers the null-string case from the constructor and a second Dispose.
			if (this._ip != System.IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this._ip);
				this._ip = System.IntPtr.Zero;
			}
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			// Both branches do the same work, because freeing HGlobal memory touches no managed
			// objects.
			if (disposing)
			{
				this.free_buffer();
			}
			else
			{
				this.free_buffer();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		private void dispose_clean_up_list()
		{
			// Entries are disposed first to last, entries that are not IDisposable are skipped,
			// and the list itself is kept.
			using (LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					do
					{
						IDisposable disposable = (IDisposable)(enumerator.Current as IDisposable);
						if (disposable != null)
						{
							disposable.Dispose();
						}
					} while (enumerator.MoveNext());
				}
			}
			GC.KeepAlive(this);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.dispose_clean_up_list();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		public class CleanupTokenA
		{
		}

		public class CleanupTokenB
		{
		}
	}

	internal class PlainContextNode : context_node_base
	{
		public static bool _Needs_Context = false;
	}

	internal class PassThroughContextNode : context_node_base
	{
		public static bool _Needs_Context = false;
	}
}
