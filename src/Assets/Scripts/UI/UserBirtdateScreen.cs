/*
 * Birthdate step of the profile flow: Init stores the profile, shows the back button only when
 * navigation history exists, activates the screen and sets the picker to today; Next writes the
 * picked date into that same profile object and passes it to ConfirmAction.
 */
using System;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils.Datepicker;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class UserBirtdateScreen : BaseScreen
    {
        [SerializeField]
        private Datepicker datepicker;

        [SerializeField]
        private GameObject backButton;

        public Action<UserProfileModel> ConfirmAction { get; set; }

        private UserProfileModel model;

        private void Start()
        {
            // Initializes the datepicker unless it already reports being initialized.
            if (!datepicker.IsInitialized)
            {
                datepicker.Initialize(false);
            }
        }

        public void Init(UserProfileModel m)
        {

            backButton.SetActive(!Navigator.Instance.IsHistoryEmpty);
            gameObject.SetActive(true);
            this.model = m;
            datepicker.SetValues(DateTime.Now);
        }

        public void Next_Click()
        {
            // Needs Init to have run first; the profile given to Init is modified directly.
            this.model.DateOfBirth = datepicker.PickedDate;
            ConfirmAction(this.model);
        }
    }
}
