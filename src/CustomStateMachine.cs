using UnityEngine;


using Drakkar;

/// <summary>
/// public class CustomStateController : State_Controller
/// {
///     public void Setup_CurrentState ()
///     {
///       ReadInput ();
/// 
///       if (*******)       State_EXIT();  
///       if (********)      GoTo ()  
/// }
/// </summary>
public class CustomStateController : Drakkar.State_Controller
{
}

/// <summary>
/// Controlador de maquinas de estado fraternal. Copiar y cambiar nombre.
/// </summary>
public class CustomStateMachine : StateMachine
{
    /// <summary>
    /// NUM_STATES must stay last, since its value is the count given to Init_StateMachine.
    /// </summary>
    public enum STATES { INIT = 0, NUM_STATES }
    // Esta lista, al ser enum, se convierte en constante de compilación. Se pueden hacer comparaciones entre estados enum sin necesidad de hacer un cast a int (++) 

    public STATES InitialState;

    /// <summary>
    /// Both the count and the initial state are cast to byte, so values above 255 wrap.
    /// </summary>
    void Awake()	// Atentos a los Awake y Strarts de Unity. No manipular matriz ni objetos dentro de estos métodos !!!
    {
        Init_StateMachine((byte)STATES.NUM_STATES, (byte)InitialState);
    }

    protected override void Setup_States()      // Atentos a los Awake y Strarts de Unity. No manipular matriz ni objetos dentro de estos métodos !!!
    {

    }
}
