using UnityEngine;
using Drakkar.Plugins.Facebook;

public class FacebookComponent : MonoBehaviour
{
	public static FacebookComponent instance;
	
	void Awake()
	{
		// Last enabled instance wins; the static post entry point does not use it.
		instance= this;
	}
	
	void Start()
	{
		// Tell the feed manager about the name of the table that will holder the facebook feeds
		FacebookFeed.SetTableName( "Facebook" );

		// First thing: init the plugin.
		Facebook.Init();
	}

	void OnEnable()
	{
		// Listen to all imporatant events
		FacebookManager.loginSuccessfulEvent += OnFacebookLoginSuccessfulEvent;
		FacebookManager.loginFailedEvent += OnFacebookLoginFailedEvent;
		FacebookManager.loginCancelledEvent += OnFacebookLoginCancelledEvent;
		FacebookManager.logoutSuccessfulEvent += OnFacebookLogoutSuccessfulEvent;

		FacebookManager.dialogSuccessfulEvent += OnFacebookDialogSuccessfulEvent;
		FacebookManager.dialogFailedEvent += OnFacebookDialogFailedEvent;
		FacebookManager.dialogCancelledEvent += OnFacebookDialogCancelledEvent;
    }
    

	/// <summary>
	/// Unhooks the static events so a disabled object receives no callbacks.
	/// </summary>
	void OnDisable()
	{
		// Remove all the event listeners
		FacebookManager.loginSuccessfulEvent -= OnFacebookLoginSuccessfulEvent;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFailedEvent;
		FacebookManager.loginCancelledEvent -= OnFacebookLoginCancelledEvent;
		FacebookManager.logoutSuccessfulEvent -= OnFacebookLogoutSuccessfulEvent;

		FacebookManager.dialogSuccessfulEvent -= OnFacebookDialogSuccessfulEvent;
		FacebookManager.dialogFailedEvent -= OnFacebookDialogFailedEvent;
		FacebookManager.dialogCancelledEvent -= OnFacebookDialogCancelledEvent;		
	}
	

	/// CALL THIS FROM UI !!!!
	public static void FacebookWantToPostFeed( FacebookFeed feed )
	{
		// Add the message to the current FacebookFeed
		Facebook.sharedManager.currentFeed= feed;

		// Login, if needed
		if( Facebook.IsAuthenticated() )
		{
			// Authenticated! Show FB Dialog
			Facebook.ShowFeedDialog( Facebook.sharedManager.currentFeed );
		}
		else
		{
			// Show FB login
			Facebook.Login();
		}
	}
	


	/// <summary>
	/// Resumes the post stored before login, if one is still pending.
	/// </summary>
	void OnFacebookLoginSuccessfulEvent()
	{
		// Publish, if pending...
		if( Facebook.sharedManager.currentFeed != null )
			Facebook.ShowFeedDialog( Facebook.sharedManager.currentFeed );
	}
	
	/// <summary>
	/// Every failure, cancel, logout or finished dialog clears the pending feed, so a later login
	/// does not repost it.
	/// </summary>
	void OnFacebookLoginFailedEvent( string error )
	{
		Facebook.sharedManager.currentFeed= null;
		
		Tree_SC.FBClose();
	}
	

	void OnFacebookLoginCancelledEvent( string error )
	{
		// Cancel publish :-(
		Facebook.sharedManager.currentFeed= null;
		
		Tree_SC.FBClose();
	}
	

	void OnFacebookLogoutSuccessfulEvent()
	{
		// Cancel publish :-(
		Facebook.sharedManager.currentFeed= null;
		
		Tree_SC.FBClose();
	}
	

	void OnFacebookDialogSuccessfulEvent()
	{
		// ok, dismiss pending post
		Facebook.sharedManager.currentFeed= null;
		
		Tree_SC.FBClose();
	}
	

	void OnFacebookDialogFailedEvent( string error )
	{
		// Cancel publish
		Facebook.sharedManager.currentFeed= null;
		
		Tree_SC.FBClose();
	}
	

	void OnFacebookDialogCancelledEvent( string error )
	{
		// Cancel publish
		Facebook.sharedManager.currentFeed= null;
		
		Tree_SC.FBClose();
	}


}
