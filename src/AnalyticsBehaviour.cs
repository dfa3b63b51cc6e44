/*
 * Sends game events to two analytics back ends: Unity Analytics custom events and a
 * GoogleAnalyticsV4 component set on this object. Most public methods fill a small dictionary,
 * send it through CustomEvent or simpleEvent, and then log a Google Analytics event. That event's
 * category comes from getSceneName, its action from the event name, and its label and value from
 * the arguments. Start and OnApplicationPause open and close Google Analytics sessions. Awake
 * hooks the Unity log so that exceptions are reported through LogError, up to a fixed count.
 * Purchases go to both transaction APIs, and the universal one also sends an attribution event.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

using UnityEngine;
using System;

public class AnalyticsBehaviour : MonoBehaviour {

	public GoogleAnalyticsV4 googleAnalytics;

	/// <summary>
	/// Returns MENU in the menu state, otherwise chapter and level joined by an underscore, e.g.
	/// chapter 2 level 7 gives "2_7".
	/// </summary>
	private string getSceneName(){
		if(Globals.Instance.StateMgr.State == PlayState.MENU)
			return "MENU";
		else
			return Globals.Instance.ProgressMgr.CurrentChapter+"_"+Globals.Instance.ProgressMgr.CurrentLevel;
	}

	private void CustomEvent(string customEventName, IDictionary<string, object> eventData)
	{
		// This Debug.Log also reaches CaptureLog, but with type Log, so it is not reported again.
		Debug.Log("logged event "+customEventName);
		UnityEngine.Analytics.Analytics.CustomEvent(customEventName,eventData);
	}

	/// <summary>
	/// Wraps one key/value pair as the whole payload of a Unity Analytics custom event.
	/// </summary>
	private void simpleEvent(string eventName, string property, object data){
		var args = new Dictionary<string,object>();
		args.Add(property,data);
		CustomEvent (eventName, args);
	}

	/// <summary>
	/// The limit is checked before the increment, so counts 0 through 5 pass and six exceptions are
	/// reported over the component's life.
	/// </summary>
	int reportsSent = 0;
	int maxReports = 5;

	/// <summary>
	/// Only set in Start, so after a resume the next pause still measures its duration from Start.
	/// </summary>
	DateTime sessionStart;

	public void Start(){
		sessionStart = DateTime.Now;
		googleAnalytics.StartSession();
	}

	void Awake() 
	{
		// Subscribed once in Awake and removed in OnDisable, so exceptions are captured only while
		// the component is enabled.
		Application.logMessageReceived += CaptureLog;
	}

	void OnDisable()
	{
		Application.logMessageReceived -= CaptureLog;
	}

	void CaptureLog(string condition, string stacktrace, LogType type)
	{
		// Only exceptions are reported; errors, warnings and the Debug.Log calls in this class are
		// ignored.
		if(type == LogType.Exception) {
			Debug.Log ("Reporting an exception");
			if(reportsSent <= maxReports){
				reportsSent++;
				// The report joins the message and the stack trace with a colon.
				LogError(condition+":"+stacktrace);
			}
		}
	}

	public void OnApplicationPause(bool paused){
		if (paused) {
			TimeSpan ts = DateTime.Now - sessionStart;
			// The duration is sent as seconds with fractions.
			simpleEvent("session_finished", "duration", ts.TotalSeconds);
			googleAnalytics.StopSession();
		} 
		else googleAnalytics.StartSession();
	}

	public void LogAttempt(int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);

		CustomEvent("attempt_made",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("attempt_made")
			.SetEventLabel(chapter+"_"+level)
			.SetEventValue(Globals.Instance.TimeMgr.TotalTimeRemaining));
	}

	public void CompleteLevel(int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);

		CustomEvent("completed_level",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("completed_level")
			.SetEventLabel(chapter+"_"+level)
			.SetEventValue(Globals.Instance.TimeMgr.TotalTimeRemaining));
	}

	public void RecordNumberOfAttempts(int chapter, int level, int attempts){
		var args = new Dictionary<string,object>();

		args.Add("attempts",attempts);
		args.Add("chapter",chapter);
		args.Add("level",level);

		CustomEvent("num_attempts",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("attempts_to_complete")
			.SetEventLabel(chapter+"_"+level)
			.SetEventValue(attempts));
	}

	public void RecordAdWatched(string adResult){
		// Called with failed, skipped or watched by the advert code; only "watched" gives the
		// event value 1.
		simpleEvent("watched_ad","ad_result", adResult);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("watched_ad")
			.SetEventLabel(adResult)
			.SetEventValue(adResult == "watched" ? 1 : 0)
			);
	}

	public void StartedTransaction(string productId, int coins, int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);
		args.Add("coins",coins);
		// The product id is stored under the key "string".
		args.Add("string", productId);

		CustomEvent("clicked_product",args);	
		// Shares the clicked_product action with StartedUniversalTransaction, and both use the
		// product id as the label.
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("clicked_product")
			.SetEventLabel(productId)
			.SetEventValue(coins));
	}

	public void StartedUniversalTransaction(string productId, ProductType type, int gameAmount, int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);
		args.Add("trans_type", type.ToString());
		args.Add("amount",gameAmount);
		args.Add("string", productId);

		CustomEvent("clicked_product",args);	
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("clicked_product")
			.SetEventLabel(productId)
			.SetEventValue(gameAmount));
	}

	public void CompletedTransaction(string productId, int coins, decimal amount, string currency, string receiptPurchaseData){
		// The receipt is passed on unchanged, and the final argument is null.
		UnityEngine.Analytics.Analytics.Transaction (productId, amount, currency, receiptPurchaseData, null);
		// Google Analytics and Unity Analytics both get the currency argument.
		googleAnalytics.LogTransaction (productId,"coin_store",(double)amount,0,0,currency);
		// The event value is the number of coins in the purchase, not the money amount.
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("buy_coins")
			.SetEventLabel(productId)
			.SetEventValue(coins));
	}

	public void CompletedUniversalTransaction(string productId, ProductType type, int gameAmount, decimal currencyAmount, string currency, string receiptPurchaseData){
		UnityEngine.Analytics.Analytics.Transaction (productId, currencyAmount, currency, receiptPurchaseData, null);
		// The affiliation "game_store" tells these purchases apart from the coin store purchases
		// in CompletedTransaction.
		googleAnalytics.LogTransaction (productId,"game_store",(double)currencyAmount,0,0,currency);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction(type.ToString())
			.SetEventLabel(productId)
			.SetEventValue(gameAmount));

		var eventValues = new Dictionary<string,object>
		(){
			{"Level",Globals.Instance.ProgressMgr.CurrentLevel},
			{"Chapter",Globals.Instance.ProgressMgr.CurrentChapter},
			{"ProductID",productId},
			{"sum",currencyAmount}
		};
			
		// The level and chapter in this event come from the progress manager, not from the
		// method's arguments.
		Kochava.FireEvent("PURCHASE_COMPLETE",Json.Serialize(eventValues));
	}

	public void WatchedReplay(int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);

		CustomEvent("watch_replay",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("watch_replay")
			.SetEventLabel("replays_watched")
			.SetEventValue(1));
	}

	public void UploadedReplay(int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);

		CustomEvent("upload_replay",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("upload_replay")
			.SetEventLabel("uploaded_replays")
			.SetEventValue(1));
	}

	public void PlaceBlock(BlockType type){
		simpleEvent("place_block", "blocktype", type.ToString());
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("place_block")
			.SetEventLabel(type.ToString())
			.SetEventValue(1));
	}

	public void ToggleMusic(bool enabled){
		simpleEvent("toggle_music", "enabled", enabled);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("toggle_music")
			.SetEventLabel(enabled.ToString())
			.SetEventValue(1));
	}

	public void OpenStore(int freeKeysAvailable, int chapter, int level){
		var args = new Dictionary<string,object>();

		args.Add("free_keys_available", freeKeysAvailable);
		args.Add("chapter",chapter);
		args.Add("level",level);

		CustomEvent("open_store",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("open_store")
			.SetEventLabel("free_keys_available")
			.SetEventValue(freeKeysAvailable));
	}

	public void SwitchState(string prevState, string nextState){
		var args = new Dictionary<string,object>();

		args.Add("prevState", prevState);
		args.Add("nextState", nextState);

		CustomEvent("switch_state",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("switch_state")
			.SetEventLabel(prevState+"->"+nextState)
			.SetEventValue(1));
	}

	/// <summary>
	/// Uses a fixed category instead of the scene name and sends nothing to Unity Analytics.
	/// </summary>
	public void XmlReceived(string xmlType, int versionNumber){
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory("loadedXml")
			.SetEventAction(xmlType)
			.SetEventLabel(versionNumber.ToString())
			.SetEventValue(1));
	}

	/// <summary>
	/// Defaults the tier to SlotTier.ALL.
	/// </summary>
	public void SpendTokens(int amount, ActionType actionType){
		SpendTokens(amount, actionType, SlotTier.ALL);
	}

	public void SpendTokens(int amount, ActionType actionType, SlotTier actionTier){
		var args = new Dictionary<string,object>();

		args.Add("numTokens", amount);
		// Action and tier are joined, e.g. "X_ALL"; the Google Analytics label also adds the
		// current play state.
		args.Add("actionType", actionType.ToString()+"_"+actionTier.ToString());

		CustomEvent("spend_tokens",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("spend_tokens")
			.SetEventLabel(actionType.ToString()+"_"+actionTier.ToString()+"_"+Globals.Instance.StateMgr.State.ToString())
			.SetEventValue(amount));
	}

	public void CollectFreeTokens(int amount){
		simpleEvent("get_free_tokens", "numTokens", amount);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("get_free_tokens")
			.SetEventLabel("tokens")
			.SetEventValue(amount));
	}

	public void InsufficientTokens(int chapter, int level, int amount){
		// The Unity event stores "chapter_level" under the key "level", while the Google Analytics
		// value is the amount that could not be spent.
		simpleEvent("ran_out_of_tokens", "level", chapter+"_"+level);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("ran_out_of_tokens")
			.SetEventLabel("spendAmount")
			.SetEventValue(amount));
	}

	public void ConsumeLife(int chapter, int level, string usage){
		var args = new Dictionary<string,object>();

		args.Add("chapter",chapter);
		args.Add("level",level);
		args.Add("usage", usage);

		CustomEvent("consume_life",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("consume_life")
			.SetEventLabel(usage)
			.SetEventValue(Globals.Instance.CurrencyMgr.Lives));
	}

	public void InsufficientLives(int chapter, int level){
		simpleEvent("ran_out_of_lives", "level", chapter+"_"+level);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("ran_out_of_lives")
			.SetEventLabel("life_cap")
			.SetEventValue(Globals.Instance.CurrencyMgr.LifeCap));
	}

	public void RatingResponseGiven(string promptType, string responseType){
		int chapter = Globals.Instance.ProgressMgr.CurrentChapter;
		int level = Globals.Instance.ProgressMgr.CurrentLevel;

		// Any platform other than Android is reported as ios.
		string platform = Application.platform == RuntimePlatform.Android ? "android" : "ios";

		// The property name is the prompt, the response and the platform joined together, and its
		// value is "chapter_level".
		simpleEvent("rating_response", promptType+"_"+responseType+"_"+platform, chapter+"_"+level);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("rating_response")
			.SetEventLabel(promptType+"_"+responseType+"_"+platform)
			.SetEventValue((chapter-1)*10+level));
	}

	public void ResetLevel(int chapter, int level, string resetType){
		// The reset kind is combined with the current play state, so one reset kind is counted
		// apart in each state.
		string type = resetType+"_"+Globals.Instance.StateMgr.State.ToString();

		var args = new Dictionary<string,object>();

		args.Add("chapter", chapter);
		args.Add("level",level);
		args.Add("type", type);

		CustomEvent("reset_level",args);
		googleAnalytics.LogEvent(new EventHitBuilder()
			.SetEventCategory(getSceneName())
			.SetEventAction("reset_level")
			.SetEventLabel(type)
			.SetEventValue(1));
	}

	public void ChangeScreen(string screenName){
		googleAnalytics.LogScreen(screenName);
		// Dispatches queued hits at once, rather than waiting for the tracker's own dispatch.
		googleAnalytics.DispatchHits();
	}

	public void LogError(string error)
	{
		simpleEvent("log_error", "error", error);
		// The false flag marks the exception as non-fatal.
		googleAnalytics.LogException(error,false);
	}

	private void AttributionCallback (string data)
	{
		// Received data is only written to the log.
		Debug.Log("Attribution Data "+data);
	}	
}
