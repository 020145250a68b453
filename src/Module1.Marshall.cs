using System.Runtime.InteropServices;

// results_marshall, Configs and Counter: construction, destruction and the members the
// dispatch and the forms call.
internal partial class Module1
{
	internal static unsafe results_marshall* ResultsMarshallInit(results_marshall* self)
	{
		ResultsListInit(&self->latest_results);
		BpResultsListInit(&self->bp_results);
		ResetTimeWeighting(self);
		return self;
	}

	/// <summary>Frees both lists.</summary>
	internal static unsafe void ResultsMarshallDestructor(results_marshall* self)
	{
		ResultsListDestroy(&self->latest_results);
		BpResultsListDestroy(&self->bp_results);
	}

	/// <summary>
	/// Copies the newest of the results that arrived into latest and empties the list; false when
	/// nothing new arrived.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TakeLatestResults(results_marshall* self, msgs.results_response* latest)
	{
		if (!HasNewResults(self))
			return false;
		self->new_bp_results_flag = false;
		std.results_list* list = (std.results_list*)GetLatestResults(self);
		int head = *(int*)list;
		if (ResultsListSize(list) == 0)
			return false;
		*latest = *(msgs.results_response*)(*(int*)(head + 4) + 8);
		ResultsListFreeNonHead(ResultsListGetAllocator(list), (std.results_list_node*)head);
		return true;
	}

	internal static unsafe void ConfigsSetVersion(Configs* cfg, float version)
	{
		cfg->version = version;
	}

	internal static unsafe float* ConfigsGetVersion(Configs* cfg)
	{
		return &cfg->version;
	}

	/// <summary>Marks the configuration as viewed.</summary>
	internal static unsafe void ConfigsClearViewed(Configs* cfg)
	{
		cfg->has_data = false;
	}

	/// <summary>True when configuration arrived since it was last viewed.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ConfigsHasData(Configs* cfg)
	{
		return cfg->has_data;
	}

	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.logger_config_message* m) { cfg->logger_config = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.session_description_response* m) { cfg->session = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.trigger_params_message* m) { cfg->trigger = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.alarm_desc_message* m) { cfg->alarm = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.email_desc_message* m) { cfg->email = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.aux_output_params_message* m) { cfg->aux = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.noise_cloud_message* m) { cfg->noise_cloud = *m; cfg->has_data = true; }
	internal static unsafe void ConfigsUpdate(Configs* cfg, msgs.noise_cloud_message_orig* m) { cfg->noise_cloud_orig = *m; cfg->has_data = true; }

	/// <summary>A counter of failed polls that runs out after max of them, when timeout is on.</summary>
	internal static unsafe Counter* CounterInit(Counter* self, int max, bool timeout)
	{
		self->m_nFails = 0;
		self->m_nMax = max;
		self->m_nTimeout = timeout ? 1 : 0;
		return self;
	}

	/// <summary>Counts one poll with nothing heard; true when the timeout is on and has run out.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CounterFail(Counter* self)
	{
		if (GetTimeout(self) == 0)
			return false;
		self->m_nFails++;
		return GetFails(self) >= GetMax(self);
	}

	internal static unsafe void CounterReset(Counter* self)
	{
		self->m_nFails = 0;
	}

	internal static unsafe void CounterDestructor(Counter* self)
	{
	}
}
