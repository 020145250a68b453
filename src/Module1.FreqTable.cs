using System;

// The sweep's table, vcnet.CFreqTable: three float vectors (first 0, last 4, end 8 each), the
// frequencies at 0, their bands at 12 and the levels measured at them at 24.
internal partial class Module1
{
	/// <summary>Constructs the table: three empty vectors, each with room for size entries.</summary>
	internal static unsafe vcnet.CFreqTable* FreqTableInit(vcnet.CFreqTable* t, int size)
	{
		VectorInit(&t->freqs);
		VectorInit(&t->bands);
		VectorInit(&t->levels);
		if (size > 0)
		{
			FloatVectorReallocate(&t->freqs, (uint)size);
			FloatVectorReallocate(&t->bands, (uint)size);
			FloatVectorReallocate(&t->levels, (uint)size);
		}
		return t;
	}

	/// <summary>Releases the table's three vectors.</summary>
	internal static unsafe void FreqTableDestroy(vcnet.CFreqTable* t)
	{
		VectorDestroy(&t->freqs);
		VectorDestroy(&t->bands);
		VectorDestroy(&t->levels);
	}

	/// <summary>Adds the full octaves 1 kHz * 2^n for n from first to last, band 1 (1/1 octave).</summary>
	internal static unsafe void FreqTableAddOctaves(vcnet.CFreqTable* t, int first, int last)
	{
		float band = 1f;
		for (int n = first; n <= last; n++)
		{
			float freq = (float)(1000.0 * PowInt(2f, n));
			PushBack(&t->freqs, &freq);
			PushBack(&t->bands, &band);
		}
	}

	/// <summary>Adds the third octaves 1 kHz * 2^(n/3) for n from first to last, band 3 (1/3 octave).</summary>
	internal static unsafe void FreqTableAddThirdOctaves(vcnet.CFreqTable* t, int first, int last)
	{
		float band = 3f;
		for (int n = first; n <= last; n++)
		{
			float freq = 1000f * powf(2f, n / 3f);
			PushBack(&t->freqs, &freq);
			PushBack(&t->bands, &band);
		}
	}
}
