/*
 * Asks for a birth time, merges it into the date already on the profile model, and passes the
 * model to ConfirmAction. Init activates the screen, stores the model and presets the picker to
 * the current time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Metrics;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Common.Services.Notification;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Datepicker;

namespace Assets.Scripts.UI
{
	public class UserBirthtimeScreen : BaseScreen
	{
		[SerializeField] private Timepicker timepicker;
		[SerializeField] private GameObject backButton;

		private UserProfileModel model;

		public Action<UserProfileModel> ConfirmAction { get; set; }

		private void Start()
		{
			if (!timepicker.IsInitialized)
			{
				timepicker.Initialize(false);
			}
		}

		public void Init(UserProfileModel m)
		{
			gameObject.SetActive(true);
			model = m;
			// Init can run before Start, so the picker may be initialized here with true. Start
			// then skips its own call with false.
			if (!timepicker.IsInitialized)
			{
				timepicker.Initialize(true);
			}
			timepicker.SetValues(DateTime.Now);
			backButton.SetActive(!Navigator.Instance.IsHistoryEmpty);
		}

		public void Next_Click(bool isSkipTime)
		{
			// DateOfBirth must already hold a value, and only its date part is kept.
			var date = model.DateOfBirth.Value.Date;
			// Skipping gives 12:00, and seconds are always set to 0.
			var time = isSkipTime ? new TimeSpan(12, 0, 0) : timepicker.PickedTime;
			model.DateOfBirth = new DateTime(date.Year, date.Month, date.Day,time.Hours, time.Minutes, 0);
			model.IsBirthTimeSetted = true;

			ConfirmAction.Invoke(model);
		}
	}
}
