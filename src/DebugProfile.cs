/*
 * Drives one row of a debug list of save profiles, identified by profileName in
 * CatSerializationManager's save set. The row refreshes its labels whenever "saveSetChanged" is
 * dispatched. It offers actions to write the current game into the profile, make it active, load
 * it over the active profile, or delete it; the actions that switch profiles end by closing the
 * game so startup picks up the new choice.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Extensions.RichString;
using Quavarel.Managers;

public class DebugProfile : KoBaseMonoBehaviour, IEventListener
{
  [HideInInspector]
  public string profileName;

  // Components
  [SerializeField]
  protected Text nameLabel;
  [SerializeField]
  protected Text lastSaveLabel;

  protected override void Start() {
    base.Start();

    KoEvents.RegisterEventListener(
      "saveSetChanged",
      this,
      delegate(EventParamsInfo epi) {
        Refresh();
      }
    );
  }

  /// <summary>
  /// Unknown names leave the labels untouched; the active marker is shown when the save set's
  /// active path name equals profileName.
  /// </summary>
  public void Refresh() {
    KoSaveProfile profile = CatSerializationManager.Get.saveSet[profileName];
    if (profile != null) {
      if (nameLabel != null) {
        nameLabel.text = profile.name;

        if (CatSerializationManager.Get.saveSet.activeSavePathName == profileName) {
          nameLabel.text += RichString.bold(" (Active)");
        }
      }

      if (lastSaveLabel != null) {
        lastSaveLabel.text = profile.lastSavedTime.ToString("MM/dd/yyyy HH:mm:ss");
      }
    }
  }

  public void SaveToProfile() {
    KoSaveProfile profile = CatSerializationManager.Get.saveSet[profileName];

    KoSaveProfile previousSaveProfile = CatSerializationManager.Get.saveProfile;
    // Both the manager's profile and the set's active profile point here for the first Save, then
    // are restored and saved again, so the current game ends up in this profile and in the
    // previous one.
    CatSerializationManager.Get.saveProfile = profile;
    CatSerializationManager.Get.saveSet.ActiveSaveProfile = profile;
    CatSerializationManager.Get.Save();

    CatSerializationManager.Get.saveProfile = previousSaveProfile;
    CatSerializationManager.Get.saveSet.ActiveSaveProfile = previousSaveProfile;
    CatSerializationManager.Get.Save();

    // Every row listens for this event, so all rows redraw with the new times.
    KoEvents.DispatchEvent("saveSetChanged");
  }

  public void SetProfileActive() {
    KoSaveProfile profile = CatSerializationManager.Get.saveSet[profileName];

    CatSerializationManager.Get.saveProfile = profile;
    CatSerializationManager.Get.saveSet.ActiveSaveProfile = profile;
    CatSerializationManager.Get.SaveSet();

    // Reload the game and let the login process load this profile
    KoSingletonManager<DebugManager>.Get.CloseGame();
  }

  public void LoadThisProfileOverActive() {
    KoSaveProfile profile = CatSerializationManager.Get.saveSet[profileName];

    KoSaveProfile previousSaveProfile = CatSerializationManager.Get.saveProfile;
    CatSerializationManager.Get.saveProfile = previousSaveProfile;
    CatSerializationManager.Get.SaveSetActiveAndInit(previousSaveProfile, profile);  // Move previous content into the profile

    // Reload the game and let the login process load this profile
    KoSingletonManager<DebugManager>.Get.CloseGame();
  }

  public void DeleteProfile() {
    KoSaveProfile profile = CatSerializationManager.Get.saveSet[profileName];

    // Delete the file
    if (File.Exists(profile.path)) {
      File.Delete(profile.path);
    }

    // Remove it from the current save set
    CatSerializationManager.Get.saveSet.profiles.Remove(profile);
    // Clear each reference the manager or set keeps to the removed profile before the set is
    // saved.
    if (CatSerializationManager.Get.saveProfile == profile) {
      CatSerializationManager.Get.saveProfile = null;
    }

    if (CatSerializationManager.Get.saveSet.ActiveSaveProfile == profile) {
      CatSerializationManager.Get.saveSet.ActiveSaveProfile = null;
    }

    if (CatSerializationManager.Get.saveSet.InitialSaveProfile == profile) {
      CatSerializationManager.Get.saveSet.InitialSaveProfile = null;
    }

    // Save the set
    CatSerializationManager.Get.Save();

    // Destroy the entry
    DestroyImmediate(gameObject);
  }


}
