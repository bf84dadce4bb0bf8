///
/// Questo componente è in ascolto degli eventi di Twitter
/// 
using UnityEngine;
using System.Collections;
using Drakkar.Plugins.Twitter;

/// <summary>
/// Bridges game code and the Twitter plugin, using the plugin's sharedManager.currentFeed as the
/// single pending-post slot: TwitterWantToPostFeed fills it, a successful login shows the dialog
/// for it, and every dialog, post or login outcome below clears it.
/// </summary>
public class TwitterComponent : MonoBehaviour
{
	/// <summary>
	/// Unity runs OnEnable before the first Start, so the handlers are already attached when the
	/// plugin initializes.
	/// </summary>
	void Start()
	{
		// First thing: init the plugin.
		Drakkar.Plugins.Twitter.Twitter.Init();
	}


	/// <summary>
	/// The events are static, so handlers are attached while enabled and detached in OnDisable to
	/// stop a disabled or destroyed component from still being called.
	/// </summary>
	void OnEnable()
	{
		TwitterManager.loginSuccessfulEvent += OnTwitterLoginSuccessfulEvent;
		TwitterManager.loginFailedEvent += OnTwitterLoginFailedEvent;
		// Dialog and post outcomes are handled separately, but each of the four clears the pending
		// feed.
		TwitterManager.showFeedDialogSuccessfulEvent += OnTwitterShowFeedDialogSuccessfulEvent;
		TwitterManager.showFeedDialogFailedEvent += OnTwitterShowFeedDialogFailedEvent;		
		TwitterManager.postFeedSuccessfulEvent += OnTwitterPostFeedSuccessfulEvent;
		TwitterManager.postFeedFailedEvent += OnTwitterPostFeedFailedEvent;

		// Timeline results are only logged; nothing else reads them.
		TwitterManager.timelineReceiveSuccessfulEvent += OnTwitterHomeTimelineReceivedEvent;
		TwitterManager.timelineReceiveFailedEvent += OnTwitterHomeTimelineFailedEvent;
	}
	
	/// <summary>
	/// Must remove exactly the handlers added in OnEnable, or one stays attached to the static
	/// event.
	/// </summary>
	void OnDisable()
	{
		TwitterManager.loginSuccessfulEvent -= OnTwitterLoginSuccessfulEvent;
		TwitterManager.loginFailedEvent -= OnTwitterLoginFailedEvent;
		TwitterManager.showFeedDialogSuccessfulEvent -= OnTwitterShowFeedDialogSuccessfulEvent;
		TwitterManager.showFeedDialogFailedEvent -= OnTwitterShowFeedDialogFailedEvent;
		TwitterManager.postFeedSuccessfulEvent -= OnTwitterPostFeedSuccessfulEvent;		
		TwitterManager.postFeedFailedEvent -= OnTwitterPostFeedFailedEvent;

		TwitterManager.timelineReceiveSuccessfulEvent -= OnTwitterHomeTimelineReceivedEvent;
		TwitterManager.timelineReceiveFailedEvent -= OnTwitterHomeTimelineFailedEvent;
	}
	


	/// <summary>
	/// FUNZIONE DA CHIAMARE!!!!
	/// </summary>
	public static void TwitterWantToPostFeed( TwitterFeed feed )
	{
		// Add the message to the current TwitterFeed
		Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed= feed;
		
		// Login, if needed
		if( Drakkar.Plugins.Twitter.Twitter.IsAuthenticated() )
		{
			// Authenticated! Show Twitter Dialog
			Drakkar.Plugins.Twitter.Twitter.ShowFeedDialog( Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed );
		}
		else
		{
			// Show Twitter login
			Drakkar.Plugins.Twitter.Twitter.Login();
		}
	}
	

	/* #pragma mark Eventi */
	private void OnTwitterLoginSuccessfulEvent( string username )
	{
		// Publish, if pending...
		if( Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed != null )
			Drakkar.Plugins.Twitter.Twitter.ShowFeedDialog( Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed );
	}
	
	
	/// <summary>
	/// Clearing here means a later successful login will not reopen a dialog for this abandoned
	/// post.
	/// </summary>
	private void OnTwitterLoginFailedEvent( string error )
	{
		Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed= null;
	}
	

	private void OnTwitterShowFeedDialogSuccessfulEvent()
	{
		// ok, dismiss pending post
		Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed= null;
	}
	

	/// <summary>
	/// The plugin's error text is shown to the user as given.
	/// </summary>
	private void OnTwitterShowFeedDialogFailedEvent( string error )
	{
		// Clear pending feed
		Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed= null;

		// Show error dialog
		PlatformUtilities.ShowAlert( "Unable to Tweet", error );
	}
	

	private void OnTwitterPostFeedSuccessfulEvent()
	{
		// ok, dismiss pending post
		Debug.Log("Twitter OK");
		Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed= null;
	}
	

	/// <summary>
	/// Same cleanup as a dialog failure, with the same alert title.
	/// </summary>
	private void OnTwitterPostFeedFailedEvent( string error )
	{
		// Cancel publish
		Drakkar.Plugins.Twitter.Twitter.sharedManager.currentFeed= null;
		PlatformUtilities.ShowAlert( "Unable to Tweet", error );
	}

	#region home timeline extraction

	/// <summary>
	/// The received list is ignored.
	/// </summary>
	private void OnTwitterHomeTimelineReceivedEvent( ArrayList lista )
	{
		Debug.Log( "Timeline received" );
	}
	
	
	private void OnTwitterHomeTimelineFailedEvent( string error )
	{
		Debug.Log( "Timeline failed: " + error );
	}
	#endregion

}
