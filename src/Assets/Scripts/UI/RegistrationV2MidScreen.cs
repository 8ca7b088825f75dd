/*
 * Intermediate registration step: each time navigation to it completes, it publishes a
 * profile-filled analytics event carrying the user's registration flow through the UniRx
 * MessageBroker, and its Next button invokes the caller's NextAction.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Models;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.UI.Base;
using UniRx;

namespace Assets.Scripts.UI
{
    public class RegistrationV2MidScreen : BaseScreen
    {
        public Action NextAction { get; set; }

        protected override void OnNavigationComplete()
        {
            // The event is published before the base class's completion handling runs.
            var log = new AnalyticLog { Key = AppStrings.PROFILE_FILLED_EVENT_KEY };
            log.Parameters.Add("reg_flow", SharedContent.Instance.UserProfile.RegistrationFlow.ToString());
            MessageBroker.Default.Publish(new AnalyticLogMessage(log));
            base.OnNavigationComplete();
        }

        public void Next_Click()
        {
            this.NextAction();
        }
    }
}
