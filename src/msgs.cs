using System.Runtime.InteropServices;

/// <summary>
/// The link to the logger and its messages. A frame is a 4-byte id, a 4-byte payload length,
/// then the payload, little-endian. Where MessageSize lists an id, the payload has that size.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 4524)]
public unsafe partial struct msgs
{
	[FieldOffset(0)] public net client;
	// The message being read: header bytes received, header, payload bytes received, payload.
	[FieldOffset(404)] public int rx_header_got;
	[FieldOffset(408)] public message_id rx_id;
	[FieldOffset(412)] public int rx_length;
	[FieldOffset(416)] public int rx_got;
	[FieldOffset(420)] public int rx_buffer;
	[FieldOffset(424)] public int rx_capacity;

	public enum message_id
	{
		logger_config = 0,
		logger_software_version = 1,
		logger_state = 2,
		email_desc = 7,
		trigger_params = 11,
		REQUEST_STAT_DOWNLOAD = 15,
		time = 20,
		logger_oper_cfg = 23,
		aux_output_params = 38,
		noise_cloud = 40,
		current_logger_warnings = 52,
		req_slm_t_weight = 57,
		logger_status = 58,
		noise_cloud_orig = 66,
		results = 70,
		bp_results = 71,
		take_ref = 72,
		session_description = 73,
		alarm_desc = 74,
		remote_get_buffer_count = 75,
		remote_get_buffer_count_stop = 76,
		buffer_status = 77,
		remote_get_triggers = 78,
		trigger_status = 79,
		DOWNLOAD_CANCELLED = 80,
		password = 81,
		password_response = 82,
		start_session = 83,
		stop_session = 84,
		get_config = 85,
		get_time = 86,
		// Session download, over the download connection (payloads below): get_session_list has
		// none; session_list is an int count then count session_list_entry; download_session is an
		// int session (its index in the list); session_record is a session_record_header then up to
		// 640 records of 16 bytes as on the card (uint16 minute, second, millisecond, flags bit 0
		// overload; float LAeq, LCeq); stat_line is a stat_line_header then the CSV line's text
		// (no end of line); download_done ends either download, and answers DOWNLOAD_CANCELLED.
		get_session_list = 87,
		session_list = 88,
		download_session = 89,
		session_record = 90,
		stat_line = 91,
		download_done = 92,
	}

	public enum logger_state_type { idle = 0, running = 1, stopping = 2, error = 3 }
	public enum logger_operation_type { none = 0, session = 1, calibration = 2, download = 3 }
	public enum session_state { stopped = 0, starting = 1, running = 2, stopping = 3 }
	public enum session_error { none = 0, bad_name = 1, card_full = 2, no_card = 3 }

	/// <summary>One second of levels: A and C weighted SPL and Leq (dB), overload, then the octave bands.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 356)]
	public struct results_response
	{
		public float spl_a;
		public float spl_c;
		public float leq_a;
		public float leq_c;
		public int overload;
		public fixed float bands[84];
	}

	[StructLayout(LayoutKind.Sequential, Size = 168)]
	public struct bp_results_response { public fixed float bands[42]; }

	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct logger_software_version_response { public float version; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct logger_state_response { public logger_state_type state; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct logger_oper_cfg_response { public int config; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct current_logger_warnings { public int warnings; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct req_slm_t_weight_message { public int weight; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct take_ref_response { public float spl_a; public float spl_c; }

	/// <summary>The operation under way, whether it is starting, and the session's state and error.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	public struct logger_status_response { public byte operation; public byte starting; public byte state; public byte error; }

	/// <summary>The logger's measurement settings.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 84)]
	public struct logger_config_message
	{
		public int sample_rate;
		public int weighting;
		public int time_weighting;
		public int log_interval;
		public float calibration;
		public fixed sbyte logger_name[64];
	}

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	public struct session_description_response { public fixed sbyte name[32]; public int files_done; public int files; public float size_mb; public int state; public fixed int spare[4]; }

	[StructLayout(LayoutKind.Sequential, Size = 72)]
	public struct trigger_params_message { public int enabled; public float threshold; public int pre_trigger; public int post_trigger; public int min_duration; public fixed sbyte file_prefix[52]; }

	[StructLayout(LayoutKind.Sequential, Size = 48)]
	public struct alarm_desc_message { public int enabled; public float threshold; public int duration; public int hysteresis; public fixed sbyte text[32]; }

	[StructLayout(LayoutKind.Sequential, Size = 1676)]
	public struct email_desc_message { public int enabled; public fixed sbyte server[260]; public fixed sbyte from[260]; public fixed sbyte to[1040]; public fixed sbyte subject[112]; }

	[StructLayout(LayoutKind.Sequential, Size = 172)]
	public struct aux_output_params_message { public int mode; public float threshold; public int duration; public fixed sbyte text[160]; }

	[StructLayout(LayoutKind.Sequential, Size = 160)]
	public struct noise_cloud_message { public int enabled; public int port; public int interval; public fixed sbyte host[148]; }

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	public struct noise_cloud_message_orig { public int enabled; public fixed sbyte host[60]; }

	/// <summary>Blocks buffered and the start of the buffer, in the 540-block chain.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct buffer_status_message { public int blocks_buffered; public int buffer_size; }

	/// <summary>One trigger buffer: status, start and end in the 540-block chain, file name.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 532)]
	public struct trigger_status_type { public int status; public int start; public int end; public fixed sbyte file_name[520]; }

	/// <summary>
	/// What a statistics download asks for: the session (its index in session_list), weighting (0 A,
	/// 1 C), interval in minutes (60, or 0, for an hour), leq_enabled at 12 also asks for the leq file of
	/// leq_interval seconds (60, or 0, for a minute), and num_percentiles percentiles in percent (10 is L10), ascending.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 56)]
	public struct stat_download_message
	{
		public int session;
		public int weighting;
		public int interval;
		public int leq_enabled;
		public int leq_interval;
		public int num_percentiles;
		public fixed float percentiles[8];
	}

	/// <summary>One session of session_list: its name, the files complete and on the card, the size.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 40)]
	public struct session_list_entry { public fixed sbyte name[32]; public short files_done; public short files; public float size_mb; }

	/// <summary>Before the records of session_record: the session's record count, and the date and hour of its file.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	public struct session_record_header { public int total_records; public ushort year; public ushort month; public ushort day; public ushort hour; }

	/// <summary>Before the text of stat_line: the file it goes in (0 stat, 1 leq) and the percentage done.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct stat_line_header { public int file; public int percent_done; }

	/// <summary>How a download ended: 0 all sent, 1 cancelled, 2 no such session; records or lines sent.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct download_done_message { public int status; public int sent; }
}

/// <summary>The logger's clock: SYSTEMTIME then TIME_ZONE_INFORMATION.</summary>
[StructLayout(LayoutKind.Sequential, Size = 188)]
public struct time_message
{
	public _SYSTEMTIME time;
	public _TIME_ZONE_INFORMATION zone;
}
