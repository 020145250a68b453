using System.Runtime.InteropServices;

/// <summary>
/// What the logger has reported, as the message dispatch leaves it for the forms: the list of
/// results at 0, flags, states, the configuration, and the raw fields Module1.Containers.cs reads (3568 on).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 3640)]
public struct results_marshall
{
	[FieldOffset(0)] public std.results_list latest_results;
	[FieldOffset(8)] public std.bp_results_list bp_results;
	[FieldOffset(16)] public bool bp_flag;
	[FieldOffset(17)] public bool new_bp_results_flag;
	[FieldOffset(18)] public bool logger_sver_flag;
	[FieldOffset(19)] public bool get_new_bp_results;
	[FieldOffset(20)] public bool get_new_bp_ref_response;
	[FieldOffset(21)] public bool get_new_bp_estimates;
	[FieldOffset(22)] public bool get_new_bp_noise;
	[FieldOffset(23)] public bool get_new_bp_extra_params;
	[FieldOffset(24)] public bool get_new_bp_noise_constants;
	[FieldOffset(25)] public bool get_new_ref_response;
	[FieldOffset(26)] public bool get_new_logger_status;
	[FieldOffset(28)] public operation_config_type opertion_config;
	[FieldOffset(32)] public msgs.session_state sess_state;
	[FieldOffset(36)] public msgs.session_error sess_error;
	[FieldOffset(40)] public logger_state_holder logger_state;
	[FieldOffset(44)] public logger_status_type logger_status;
	[FieldOffset(52)] public ref_response_type ref_response;
	[FieldOffset(64)] public Configs configs;

	public struct operation_config_type { public int config; }
	public struct logger_state_holder { public msgs.logger_state_type state; }
	public struct logger_status_type { public msgs.logger_operation_type current_operation_type; public int operation_starting; }
	public unsafe struct ref_response_type { public fixed float ref_psd[2]; }
}

/// <summary>Which parts of the configuration a form refreshes when the logger answers.</summary>
public struct Responses
{
	public bool refresh_on_noise;
	public bool refresh_on_ref;
	public bool refresh_on_alarm_thresh;
	public bool refersh_on_bp_alarm;
	public bool refresh_on_aux_out;
	public bool refresh_noise_cloud;
}
