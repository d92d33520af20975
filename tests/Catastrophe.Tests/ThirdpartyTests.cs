using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    [Collection("engine")]
    public class ThirdpartyTests
    {
        [Fact]
        public void FriendRequestReachesTheOtherAccountThroughTheBackend()
        {
            HeadlessEngine.Reset();
            KoEvents.Shutdown();
            PlayFabBackend.EndSession();
            string data = Path.Combine(Path.GetTempPath(), "thirdparty-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            HeadlessEngine.SetPaths(data);

            HeadlessEngine.RegisterScene("Bootstrap", () =>
            {
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<KoLoader>();
                managers.AddComponent<CatPlayFabManager>();
                managers.AddComponent<KoPlayFabFriendRequests>();
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Bootstrap");
            HeadlessEngine.Frames(10);

            // Loading logged this device in and registered its share code.
            CatPlayFabManager playFab = CatPlayFabManager.Get;
            KoPlayFabFriendRequests friends = KoSingletonManager<KoPlayFabFriendRequests>.Get;
            Assert.True(friends.IsLoaded);
            string deviceAccount = playFab.playfabID;
            string deviceShareCode = friends.ShareId;
            Assert.NotNull(deviceAccount);
            Assert.Equal(5, deviceShareCode.Length);

            // Another player finds this device's player by the share code and asks to be friends.
            playFab.StartCoroutine(playFab.ClientAPI.LoginWithCustomID("another-player"));
            HeadlessEngine.Frames(2);
            string otherAccount = playFab.playfabID;
            Assert.NotEqual(deviceAccount, otherAccount);

            FriendInfo found = null;
            friends.SearchByShareIdFullInfo(deviceShareCode, info => found = info, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.Equal(deviceAccount, found.FriendPlayFabId);
            bool sent = false;
            friends.SendFriendRequestByPlayFabId(otherAccount, found.FriendPlayFabId, () => sent = true, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.True(sent);

            // Back on this device: the request is in the list, and approving it makes them friends.
            playFab.StartCoroutine(playFab.PlatformSpecificLogin());
            HeadlessEngine.Frames(2);
            Assert.Equal(deviceAccount, playFab.playfabID);

            List<FriendInfo> requests = null;
            friends.PullFriendRequestList(list => requests = list, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.Equal(new[] { otherAccount }, requests.ConvertAll(r => r.FriendPlayFabId).ToArray());

            friends.ApproveFriendRequest(deviceAccount, otherAccount, () => { }, error => Assert.Fail(error.ErrorMessage));
            List<FriendInfo> friendList = null;
            friends.GetFriendsList(result => friendList = result.Friends, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.Equal(otherAccount, Assert.Single(friendList).FriendPlayFabId);
            Assert.Contains(deviceAccount, PlayFabBackend.GetAccount(otherAccount).Friends);
            Assert.Empty(PlayFabBackend.GetAccount(deviceAccount).FriendRequests);
        }
    }
}
