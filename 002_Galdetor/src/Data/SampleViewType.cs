/*
 * Names three kinds of sample view: current, default or plain.
 */
namespace Galdetor.Data
{
	public enum SampleViewType
	{
		CURRENT_SAMPLEVIEW,
		DEFAULT_SAMPLEVIEW,
		SAMPLEVIEW
	}
}
