// Stand-in for the Google Analytics V4 Unity plug-in (GoogleAnalyticsV4 and its hit builders): builds hits and sends nothing.
public class GoogleAnalyticsV4
{
	/// <summary>
	/// The instance exists from the start here, whereas in the plug-in it is set only when the
	/// GoogleAnalyticsV4 component awakes in a scene.
	/// </summary>
	static readonly GoogleAnalyticsV4 _instance = new GoogleAnalyticsV4();

	public static GoogleAnalyticsV4 instance { get { return _instance; } }

	public void SetUserIDOverride(string userID) { }
	public void LogScreen(AppViewHitBuilder builder) { }
	public void LogEvent(EventHitBuilder builder) { }
	public void LogTiming(TimingHitBuilder builder) { }
	public void LogItem(ItemHitBuilder builder) { }
	public void LogTransaction(TransactionHitBuilder builder) { }
	public void LogException(ExceptionHitBuilder builder) { }
}

public class HitBuilder<T>
{
	/// <summary>
	/// Every setter ignores its value and returns the builder, whereas the plug-in's builders store
	/// the values for the hit.
	/// </summary>
	public T SetCustomDimension(int dimensionNumber, string value) { return (T)(object)this; }
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
	public AppViewHitBuilder SetScreenName(string screenName) { return this; }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	public EventHitBuilder SetEventCategory(string eventCategory) { return this; }
	public EventHitBuilder SetEventAction(string eventAction) { return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { return this; }
	public EventHitBuilder SetEventValue(long eventValue) { return this; }
}

public class TimingHitBuilder : HitBuilder<TimingHitBuilder>
{
	public TimingHitBuilder SetTimingCategory(string timingCategory) { return this; }
	public TimingHitBuilder SetTimingName(string timingName) { return this; }
	public TimingHitBuilder SetTimingLabel(string timingLabel) { return this; }
	public TimingHitBuilder SetTimingInterval(long timingInterval) { return this; }
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
	public ItemHitBuilder SetTransactionID(string transactionID) { return this; }
	public ItemHitBuilder SetName(string name) { return this; }
	public ItemHitBuilder SetCategory(string category) { return this; }
	public ItemHitBuilder SetSKU(string sku) { return this; }
	public ItemHitBuilder SetCurrencyCode(string currencyCode) { return this; }
	public ItemHitBuilder SetPrice(double price) { return this; }
	public ItemHitBuilder SetQuantity(long quantity) { return this; }
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
	public TransactionHitBuilder SetTransactionID(string transactionID) { return this; }
	public TransactionHitBuilder SetAffiliation(string affiliation) { return this; }
	public TransactionHitBuilder SetCurrencyCode(string currencyCode) { return this; }
	public TransactionHitBuilder SetRevenue(double revenue) { return this; }
	public TransactionHitBuilder SetTax(double tax) { return this; }
	public TransactionHitBuilder SetShipping(double shipping) { return this; }
}

public class ExceptionHitBuilder : HitBuilder<ExceptionHitBuilder>
{
	public ExceptionHitBuilder SetExceptionDescription(string exceptionDescription) { return this; }
	public ExceptionHitBuilder SetFatal(bool fatal) { return this; }
}
