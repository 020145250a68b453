/*
 * Holds shared result state for the logger connection in one results_marshall. Message handlers
 * store incoming responses through the Set and Update methods, and readers poll them through the
 * Get, Has and Take methods. Every configuration message is forwarded to the embedded Configs
 * object. Several values are passed on through flags: a setter raises a flag and a Take method
 * reports and lowers it, so each new value is seen once. Bp data is reported only when every part
 * has arrived, and some parts are waived for older logger versions.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	
	
	/// <summary>
	/// Only the refresh flags are set; other fields of Responses are left as they are.
	/// </summary>
	internal static unsafe Responses* ResponsesInit(Responses* self)
	{	
		self->refresh_on_noise = false;
		self->refresh_on_ref = false;
		self->refresh_on_alarm_thresh = false;
		self->refersh_on_bp_alarm = false;
		self->refresh_on_aux_out = false;
		self->refresh_noise_cloud = false;
		return (self);
	}

	
	
	internal static unsafe void SetLatestResults(results_marshall* self, msgs.results_response* latest_results)
	{	
		// The marshall itself is passed as the list, and the pointer held in its first word is
		// passed as the insert position.
		ResultsListInsert((std.results_list*)self, (std.results_list_node*)*(int*)self, latest_results);
		
		self->new_bp_results_flag = true;
	}

	
	
	internal static unsafe void SetBpResults(results_marshall* self, msgs.bp_results_response* latest_results)
	{	
		self->bp_flag = true;
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasNewResults(results_marshall* self)
	{	
		return (self->new_bp_results_flag);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool GetSlaveVersion(results_marshall* self, float* version)
	{	
		// The version is copied even if none has arrived; the return value tells whether Update
		// has stored a software version.
		float* slv_version = ConfigsGetVersion(&self->configs);
		*version = *slv_version;
		return (self->logger_sver_flag);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.logger_software_version_response* software_version)
	{	
		Configs* cfg = &self->configs;
		// The version is read as the first float of the response. Storing it also raises the flag
		// read by GetSlaveVersion and clears the viewed state of the configs.
		ConfigsSetVersion(cfg, *(float*)software_version);
		self->logger_sver_flag = true;
		ConfigsClearViewed(cfg);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.logger_config_message* curr_logger_config)
	{	
		ConfigsUpdate(&self->configs, curr_logger_config);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.session_description_response* curr_session)
	{	
		ConfigsUpdate(&self->configs, curr_session);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.trigger_params_message* curr_trigger)
	{	
		ConfigsUpdate(&self->configs, curr_trigger);
	}

	
	
	internal static unsafe void SetOperationConfig(results_marshall* self, msgs.logger_oper_cfg_response* operation_config)
	{	
		// Only the first int of the response is kept.
		self->opertion_config.config = *(int*)operation_config;
	}

	
	
	internal static unsafe int GetOperationConfig(results_marshall* self)
	{	
		return (self->opertion_config.config);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.alarm_desc_message* curr_alarm)
	{	
		ConfigsUpdate(&self->configs, curr_alarm);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.email_desc_message* curr_email)
	{	
		ConfigsUpdate(&self->configs, curr_email);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.aux_output_params_message* aux)
	{	
		ConfigsUpdate(&self->configs, aux);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.noise_cloud_message* noisecloud)
	{	
		ConfigsUpdate(&self->configs, noisecloud);
	}

	
	
	internal static unsafe void Update(results_marshall* self, msgs.noise_cloud_message_orig* noisecloud)
	{	
		ConfigsUpdate(&self->configs, noisecloud);
	}
	
	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasConfigData(results_marshall* self)
	{	
		return (ConfigsHasData(&self->configs));
	}

	
	
	internal static unsafe void ClearViewed(results_marshall* self)
	{	
		ConfigsClearViewed(&self->configs);
	}

	
	
	internal static unsafe msgs.session_state GetSessionState(results_marshall* self)
	{	
		return (self->sess_state);
	}

	
	
	internal static unsafe msgs.session_error GetSessionError(results_marshall* self)
	{	
		return (self->sess_error);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TakeNewBpData(results_marshall* self)
	{	
		Configs* cfg = &self->configs;
		// A version of 8.06 or lower counts the noise part as present, and a version below 10.0
		// counts the noise constants as present. E.g. at 9.5 only the constants are waived, so the
		// other five flags must already be set.
		if (*ConfigsGetVersion(cfg) <= 8.06f)
			self->get_new_bp_noise = true;
		
		if (*ConfigsGetVersion(cfg) < 10.0f)
			self->get_new_bp_noise_constants = true;
		
		bool new_bp_data = self->get_new_bp_results && self->get_new_bp_ref_response && self->get_new_bp_estimates && self->get_new_bp_noise && self->get_new_bp_extra_params && self->get_new_bp_noise_constants;
		// All six flags are cleared together, so later calls return false until every part arrives
		// again.
		if (new_bp_data)
		{	
			self->get_new_bp_results = false;
			self->get_new_bp_ref_response = false;
			self->get_new_bp_estimates = false;
			self->get_new_bp_noise = false;
			self->get_new_bp_extra_params = false;
			self->get_new_bp_noise_constants = false;
		}

		return (new_bp_data);
	}

	
	
	internal static unsafe void ClearBpData(results_marshall* self)
	{	
		// Clears the same six flags as a successful TakeNewBpData and drops any partial set.
		self->get_new_bp_results = false;
		self->get_new_bp_ref_response = false;
		self->get_new_bp_estimates = false;
		self->get_new_bp_noise = false;
		self->get_new_bp_extra_params = false;
		self->get_new_bp_noise_constants = false;
	}

	
	
	internal static unsafe void SetLoggerState(results_marshall* self, msgs.logger_state_response* state)
	{	
		// The state is read from the start of the response.
		self->logger_state.state = *(msgs.logger_state_type*)state;
	}

	
	
	internal static unsafe msgs.logger_state_type GetLoggerState(results_marshall* self)
	{	
		return (self->logger_state.state);
	}
	
	
	internal static unsafe void RequestLoggerStatus(results_marshall* self)
	{	
		// Only raises a flag; nothing is sent here.
		self->get_new_logger_status = true;
	}
	
	
	internal static unsafe msgs.logger_operation_type GetOperationType(results_marshall* self)
	{	
		return (self->logger_status.current_operation_type);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsOperationStarting(results_marshall* self)
	{	
		// Any nonzero operation_starting counts as true.
		return (self->logger_status.operation_starting != 0);
	}

	
	
	internal static unsafe void SetRefResponse(results_marshall* self, msgs.take_ref_response* ref_response)
	{	
		// The first two floats of the response are stored, and the flag for TakeNewRefResponse is
		// raised.
		float* psd = (float*)ref_response;
		self->ref_response.ref_psd[0] = psd[0];
		self->ref_response.ref_psd[1] = psd[1];
		self->get_new_ref_response = true;
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TakeNewRefResponse(results_marshall* self)
	{	
		// Read-once: returns true at most once for each SetRefResponse call.
		bool new_ref_response = self->get_new_ref_response;
		if (new_ref_response == true)
			self->get_new_ref_response = false;
		
		return (new_ref_response);
	}

	
	
	internal static unsafe void GetRefResponse(results_marshall* self, float* spla, float* splc)
	{	
		*spla = self->ref_response.ref_psd[0];
		*splc = self->ref_response.ref_psd[1];
	}
}
