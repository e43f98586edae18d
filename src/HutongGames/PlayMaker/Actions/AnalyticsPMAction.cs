/*
 * PlayMaker state action that sends one analytics event with a parameter, both picked as enums in
 * the action's settings, when its state is entered.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Analytics")]
    public class AnalyticsPMAction : FsmStateAction
    {

        [ObjectType(typeof(AnalyticsCustomEvents))]
        [Tooltip("Analytics Custom Event")]
        public FsmEnum analyticsEvent;
        
        
        [ObjectType(typeof(AnalyticsCustomEventParams))]
        [Tooltip("Analytics Custom Event Parameter")]
        public FsmEnum eventParameter;
        

        public override void Reset()
        {
            
        }

        public override void OnEnter()
        {
            // The action finishes right on entry; the stored enum values are cast back to the
            // game's analytics enum types before sending.
            Finish();
            
            GameManager.Instance.SendAnalyticsEventWithComment((AnalyticsCustomEvents)analyticsEvent.Value, (AnalyticsCustomEventParams) eventParameter.Value);
        }
    }
}
