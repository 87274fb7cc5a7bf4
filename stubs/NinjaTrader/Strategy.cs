// Stand-in for NinjaTrader 7 (NinjaTrader.Strategy): AcmeChartUtils.cs names this namespace and uses nothing in it.
namespace NinjaTrader.Strategy
{
	public class StrategyBase
	{
	}
}
