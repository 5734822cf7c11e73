/*
 * Tests the controller that follows a Lync client. Each test gets a new LyncController, but the
 * client comes from the static LyncClient.GetClient(false) and the static Running flag, so client
 * state carries from one test to the next. The constructor marks the client running and signs it
 * out, and Dispose calls DeInit. Tests call Init first, then drive the client directly and check
 * that ClientState, WhoAmI and the conversation count follow it.
 */
using System;
using elleFen;
using Microsoft.Lync.Model;
using Xunit;

// The stand-in serves one simulated client, so these tests share it and run one at a time.
public class LyncControllerTests : IDisposable
{
    private readonly LyncController controller = new LyncController();

    public LyncControllerTests()
    {
        LyncClient.Running = true;
        // Undoes a sign-in left by an earlier test, which lets the tests expect lcsSignedOut after
        // Init.
        LyncClient.GetClient(false).BeginSignOut(null, null);
    }

    public void Dispose()
    {
        controller.DeInit();
        // Keeps the client marked running even after a test turned it off.
        LyncClient.Running = true;
    }

    [Fact]
    public void InitWithTheClientRunningReportsItsState()
    {
        controller.Init();

        Assert.Equal(LyncControllerState.lcnsInitialised, controller.ControllerState);
        Assert.Equal(LyncClientState.lcsSignedOut, controller.ClientState);
    }

    [Fact]
    public void InitWithNoClientIsAnError()
    {
        LyncClient.Running = false;

        controller.Init();

        Assert.Equal(LyncControllerState.lcnsError, controller.ControllerState);
        Assert.Equal(LyncClientState.lcsNotRunning, controller.ClientState);
    }

    [Fact]
    public void ClientThatGoesAwayIsFoundAgainByInit()
    {
        controller.Init();

        LyncClient.Running = false;
        // Without a new Init this reads lcsUnknown, unlike the lcsNotRunning that Init reports
        // when it finds no client.
        Assert.Equal(LyncClientState.lcsUnknown, controller.ClientState);

        LyncClient.Running = true;
        controller.Init();
        Assert.Equal(LyncClientState.lcsSignedOut, controller.ClientState);
    }

    [Fact]
    public void SignMeOutSignsOutASignedInClient()
    {
        controller.Init();
        LyncClient.GetClient(false).BeginSignIn("sip:me@work.example", "WORK\\me", "secret", null, null);
        Assert.Equal(LyncClientState.lcsSignedIn, controller.ClientState);
        Assert.Equal("sip:me@work.example", controller.WhoAmI);

        controller.SignMeOut();

        Assert.Equal(LyncClientState.lcsSignedOut, controller.ClientState);
        Assert.Equal(ClientState.SignedOut, LyncClient.GetClient(false).State);
    }

    [Fact]
    public void ConversationsAreCountedAndReported()
    {
        controller.Init();
        int changes = 0;
        controller.ConvoCountChanged += (sender, e) => changes++;

        var conversation = LyncClient.GetClient(false).ConversationManager.AddConversation();
        Assert.Equal(1, controller.ConversationCounter);
        Assert.True(controller.ActiveConversations);

        conversation.End();
        Assert.Equal(0, controller.ConversationCounter);
        Assert.False(controller.ActiveConversations);
        // One change as the count goes from 0 to 1, and one as End takes it back to 0.
        Assert.Equal(2, changes);
    }

    [Fact]
    public void EveryClientStateMapsToTheControllerStateOfTheSameName()
    {
        foreach (ClientState state in Enum.GetValues(typeof(ClientState)))
        {
            // The cast keeps the number, so SignedOut must map to a member named lcsSignedOut with
            // the same value; a number with no member prints as digits and fails.
            Assert.Equal("lcs" + state, ((LyncClientState)state).ToString());
        }
    }
}
