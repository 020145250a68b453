using System.Runtime.InteropServices;

/// <summary>
/// The logger's configuration as it last arrived: the software version, whether something new
/// arrived since a form last viewed it, and a copy of each configuration message.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Configs
{
	public float version;
	public bool has_data;
	public msgs.logger_config_message logger_config;
	public msgs.session_description_response session;
	public msgs.trigger_params_message trigger;
	public msgs.alarm_desc_message alarm;
	public msgs.email_desc_message email;
	public msgs.aux_output_params_message aux;
	public msgs.noise_cloud_message noise_cloud;
	public msgs.noise_cloud_message_orig noise_cloud_orig;
}
