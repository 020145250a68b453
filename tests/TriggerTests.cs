using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

/// <summary>The trigger buffer view and the internal buffer status, opened from Form1's menu against the bench.</summary>
public unsafe class TriggerTests
{
	/// <summary>A Form1 connected to the bench with a session running.</summary>
	private static rem_app.Form1 ConnectAndStartSession()
	{
		var form = Ui.Connected();
		sbyte* name = stackalloc sbyte[32];
		name[0] = (sbyte)'t';
		Assert.True(rem_app.Form1.messages.write(msgs.message_id.start_session, 32, name) > 0);
		return form;
	}

	[Fact]
	public void TriggerViewShowsTheBufferRecordingUntilPostSecondsAfterTheFall()
	{
		string level = Path.GetTempFileName();
		File.WriteAllText(level, "70");
		using (var bench = new Bench("1234", 70, "--level-file \"" + level + "\""))
		{
			var form = ConnectAndStartSession();
			try
			{
				Ui.Pump(1500);
				File.WriteAllText(level, "90");
				var durations = new List<uint>();
				string file = null, next = null;
				DateTime fell = DateTime.MaxValue, complete = DateTime.MaxValue, deadline = DateTime.UtcNow.AddSeconds(20);
				Ui.Answering(() => Ui.Call(form, "mnu_triggers_Click", null, EventArgs.Empty), f =>
				{
					var grid = Ui.Field<DataGridView>(f, "datagrid_triggers");
					if ("Recording".Equals(grid[1, 0].Value) && (durations.Count == 0 || durations[durations.Count - 1] != (uint)grid[2, 0].Value))
					{
						durations.Add((uint)grid[2, 0].Value);
						file = (string)grid[3, 0].Value;
						next = (string)grid[1, 1].Value;
						// Three seconds above the threshold, then below it: the buffer runs on for post (5) seconds.
						if (durations.Count == 3)
						{
							File.WriteAllText(level, "70");
							fell = DateTime.UtcNow;
						}
					}
					if ("Complete".Equals(grid[1, 0].Value) || DateTime.UtcNow > deadline)
					{
						complete = DateTime.UtcNow;
						f.DialogResult = DialogResult.Cancel;
					}
				});
				Assert.True(durations.Count >= 3 && durations[1] > durations[0]);
				Assert.InRange((complete - fell).TotalSeconds, 4.5, 10);
				Assert.StartsWith("TRG", file);
				Assert.EndsWith(".wav", file);
				Assert.Equal("Empty", next);
				// The answer to the last request arrives after the form freed its buffer.
				Ui.Pump(1500);
				Assert.True(Ui.IsConnected(form));
			}
			finally
			{
				form.Dispose();
				File.Delete(level);
			}
		}
	}

	[Fact]
	public void BufferViewFollowsTheChainAndClosingStopsTheUpdates()
	{
		using (var bench = new Bench("1234", 90))
		{
			var form = ConnectAndStartSession();
			try
			{
				// Mono's reflection cannot read a static pointer field: load it in a method of the form's own.
				var read = new DynamicMethod("read", typeof(IntPtr), Type.EmptyTypes, typeof(rem_app.buffer_chain_frm), true);
				ILGenerator il = read.GetILGenerator();
				il.Emit(OpCodes.Ldsfld, typeof(rem_app.buffer_chain_frm).GetField("curr_buffer_status", BindingFlags.Static | BindingFlags.NonPublic));
				il.Emit(OpCodes.Ret);
				var block = (Func<IntPtr>)read.CreateDelegate(typeof(Func<IntPtr>));
				Func<msgs.buffer_status_message> status = () => *(msgs.buffer_status_message*)block();
				var seen = new List<msgs.buffer_status_message>();
				DateTime deadline = DateTime.UtcNow.AddSeconds(10);
				Ui.Answering(() => Ui.Call(form, "mnu_buffers_Click", null, EventArgs.Empty), f =>
				{
					msgs.buffer_status_message s = status();
					if (s.blocks_buffered != 0 && (seen.Count == 0 || seen[seen.Count - 1].blocks_buffered != s.blocks_buffered))
						seen.Add(s);
					if (seen.Count >= 3 || DateTime.UtcNow > deadline)
						f.DialogResult = DialogResult.Cancel;
				});
				Assert.Equal(3, seen.Count);
				// The write position moves on and the buffered blocks grow with the trigger being recorded.
				Assert.True(seen[2].blocks_buffered > seen[1].blocks_buffered);
				Assert.True((seen[2].blocks_buffered - seen[2].buffer_size + 540) % 540 > (seen[1].blocks_buffered - seen[1].buffer_size + 540) % 540);
				Ui.Pump(1500);
				msgs.buffer_status_message closed = status();
				Ui.Pump(2500);
				Assert.Equal(closed.blocks_buffered, status().blocks_buffered);
			}
			finally
			{
				form.Dispose();
			}
		}
	}

	[Fact]
	public void ChainDistanceWrapsAt540()
	{
		var frm = (trigger_frm)FormatterServices.GetUninitializedObject(typeof(trigger_frm));
		GC.SuppressFinalize(frm);
		Assert.Equal(20u, Ui.Call(frm, "bchain_diff", 530, 10));
		Assert.Equal(1u, Ui.Call(frm, "bchain_diff", 539, 0));
		Assert.Equal(520u, Ui.Call(frm, "bchain_diff", 10, 530));
		Assert.Equal(0u, Ui.Call(frm, "bchain_diff", 10, 10));
	}
}
