/*
 * Two values, ONSCREEN and OFFSCREEN, naming the kind of benchmark run.
 */
namespace Benchmark.Models
{
	public enum BenchmarkType
	{
		ONSCREEN,
		OFFSCREEN
	}
}
