using UnityEngine;
using Drakkar.RateApp;

public class HelperGUI : MonoBehaviour
{
	/// <summary>
	/// Handlers are added in Start and removed in OnDestroy.
	/// </summary>
	void Start ()
	{
		// Attach to the main events of RateApp
		RateAppManager.buttonRatePressedEvent += OnButtonRatePressedEvent;
		RateAppManager.buttonLaterPressedEvent += OnButtonLaterPressedEvent;
		RateAppManager.buttonNeverPressedEvent += OnButtonNeverPressedEvent;
		RateAppManager.dialogDidShowEvent += OnDialogDidShowEvent;
		RateAppManager.resetSuccessfulEvent += OnResetSuccessfulEvent;
	}
	
	void OnDestroy()
	{
		RateAppManager.buttonRatePressedEvent -= OnButtonRatePressedEvent;
		RateAppManager.buttonLaterPressedEvent -= OnButtonLaterPressedEvent;
		RateAppManager.buttonNeverPressedEvent -= OnButtonNeverPressedEvent;
		RateAppManager.dialogDidShowEvent -= OnDialogDidShowEvent;
		RateAppManager.resetSuccessfulEvent -= OnResetSuccessfulEvent;
	}
	

	void Update ()
	{
	}
	
	void OnGUI()
	{
		float y = 5f;
		float x = 5f;
		// Doubles sizes only when the screen is exactly 960 wide; every other width gets the small
		// layout.
		float buttonWidth = Screen.width == 960f ? 310f : 155f;
		float buttonHeight = Screen.width == 960f ? 80f : 40f;
		
		// Row step is the button height plus a gap, e.g. 80 + 20 = 100 at width 960.
		float space = buttonHeight + ( Screen.width == 960f ? 20f : 10f );
		
		// Fai Init all'inizio dell'app
		if( GUI.Button( new Rect(x,y,buttonWidth,buttonHeight), "Init" ) )
			RateApp.Init();
		
		// Incrementa un ipotetico contatore di uso dell'app
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "IncCounter" ) )
			RateApp.IncCounter();
		

		// Mostra RateApp se il contatore ha superato il numero di volte impostato vengono rispettate
		// tutte le condizioni
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "Show" ) )
			RateApp.Show();
		
		// Mostra comunque RateApp, viene ignorato il numero di utilizzi dell'app e il dialog comparirà sempre
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "Show force" ) )
			RateApp.Show(true);
		
		// Resetta il counter degi utilizzi e le scelte fatte dall'utente.
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "Reset" ) )
			RateApp.Reset();

		// Change text on the fly
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "ChangeText" ) )
			RateApp.ChangeText( "titolo", "vuoi tu ratare l'app?", "si lo voglio", "forse dopo", "mai" );
		
		
		/// BUTTON su lato destro dello schermo
		y= 5f;
		// Right column keeps a 5 pixel margin, e.g. 960 - 5 - 310 = 645.
		x= Screen.width-5f-buttonWidth;
		
		// -
		if( GUI.Button( new Rect(x,y,buttonWidth,buttonHeight), "-" ) )
		{
		}

		// -
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "-" ) )
		{
		}

		// -
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "-" ) )
		{
		}

		// -
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "-" ) )
		{
		}

		// -
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "-" ) )
		{
		}

		// -
		if( GUI.Button( new Rect(x,y+=space,buttonWidth,buttonHeight), "-" ) )
		{
		}

	}


	/* #pragma mark Events */
	void OnButtonRatePressedEvent()
	{
		Debug.Log( "Sono dentro l'evento OnButtonRatePressedEvent" );
	}
	

	void OnButtonLaterPressedEvent()
	{
		Debug.Log( "Sono dentro l'evento OnButtonLaterPressedEvent" );
	}
	
	void OnButtonNeverPressedEvent()
	{
		Debug.Log( "Sono dentro l'evento OnButtonNeverPressedEvent" );
	}
	
	void OnDialogDidShowEvent()
	{
		Debug.Log( "Sono dentro l'evento OnRateDialogDidShowEvent" );
	}
	
	
	void OnResetSuccessfulEvent()
	{
		Debug.Log( "Sono dentro l'evento OnResetSuccessfulEvent" );
	}


}
