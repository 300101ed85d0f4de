/*
 * Holds lung period offsets and lengths, collected in a list with a sample count.
 */
using System.Collections.Generic;


public class LungPeriod_t
{
	public int offset;
	public int length;
}

public class LPI_t
{
	public int nrSamples;
	public List<LungPeriod_t> data;
	public int typeFirst;

	public LPI_t()
	{
		data = new List<LungPeriod_t>();
	}
}
