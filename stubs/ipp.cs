// Stand-in for the Intel IPP signal-processing calls the code makes.
internal partial class Module1
{
	internal static unsafe int ippsConvert_16s32f(short* pSrc, float* pDst, int len)
	{
		for (int i = 0; i < len; i++)
			pDst[i] = pSrc[i];
		return 0;
	}

	internal static unsafe int ippsMulC_32f_I(float val, float* pSrcDst, int len)
	{
		for (int i = 0; i < len; i++)
			pSrcDst[i] *= val;
		return 0;
	}

	internal static unsafe void ippsFree(void* ptr) { heap_free_block(ptr); }
}
