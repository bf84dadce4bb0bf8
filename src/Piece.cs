/*
 * Drives one falling stone: it moves down, spins, and on touching a target it scores, breaks or
 * applies a bonus. Objects are reactivated rather than recreated, so OnEnable resets the per-run
 * state each time, and each trigger outcome except a clear UNFORSEEN piece ends by deactivating
 * the object. Defuzz heals fuzzy stones, MakeFuzz makes them fuzzy and ChangeColor swaps in a
 * recoloured piece. The shadow events change the skin only while the shadow camera renders.
 */
using UnityEngine;
using Drakkar;

public class Piece : MonoBehaviour 
{
	/// <summary>
	/// Static, so it starts or stops the descent of every piece at once.
	/// </summary>
	public static bool Move = true;
	public Type type;
	public Transform Pebble;
	public Transform Particles;
	public Drakkar.SoundFX Tone;
	public ParticleSystem FuzzyFx;
	
	internal Skin_Manager _skin;
	internal Transform _transform;
	internal Renderer _renderer;
	internal GameObject _gameObject;
	private AudioSource _audio;
	
	/// <summary>
	/// Seconds since the piece was enabled, summed from DrakkarTime; the tutorial signals wait
	/// until it reaches 2.
	/// </summary>
	internal float life;
	
	internal Type collidedType;
	
	internal bool Alive = true;
	
	internal bool Fuzzy;
	internal float FuzzyRot;
	
	internal int rail;
	
	internal float direction = 1;
	
	internal bool changed;
	
	
	internal BonusType Bonus;
	
	/// <summary>
	/// Event handlers are added in Awake and removed in OnDestroy, so pooled reuse doesn't subscribe
	/// twice.
	/// </summary>
	private void Awake()
	{
		_skin = GetComponent<Skin_Manager>();
		
		_transform = transform;
		_gameObject = gameObject;
		_renderer = renderer;
		_audio = audio;
		
		
		ShadowManager.ShadowModeEvent += ShadowMode;
		ShadowManager.NormalModeEvent += NormalMode;
		
		Tree_SC.Piece_BroadCast+=PieceBroadCast;
	}
	
	private void OnDestroy()
	{
		ShadowManager.ShadowModeEvent -= ShadowMode;
		ShadowManager.NormalModeEvent -= NormalMode;
		
		Tree_SC.Piece_BroadCast-=PieceBroadCast;
	}
	
	private void OnEnable()
	{
		Alive = true;
		life = 0;
		changed = false;
		Pebble.rotation = Quaternion.identity;
		direction = Random.value > 0.5f? 1 : -1; ;
		
		// UNFORSEEN pieces start fuzzy with FuzzyRot 0, so they spin only about Y. Other types
		// start clear, with a FuzzyRot of 270 or -270 kept ready for when they become fuzzy.
		Fuzzy = type == Type.UNFORSEEN;
		if(type != Type.UNFORSEEN)
			FuzzyRot = 270*((Random.value > 0.5f)?-1:1);
		else
			FuzzyRot = 0;
		
		_audio.enabled = false;
	}
	
	private void Update()
	{
		if(Alive)
		{	
			if(Move)
				MoveDownward();
			
			FuzzyFx.enableEmission = Fuzzy;
			_audio.enabled = (Fuzzy&&!Scroll_SC.Open);
			
			
			if(Fuzzy)
			{
				// Example: with FuzzyRot 270 and a 0.02 s frame, the pebble turns 10.8 degrees on
				// X, 1 degree on Y and 5.4 degrees on Z.
				Pebble.Rotate(2*FuzzyRot*DrakkarTime.DeltaTime(),direction*50f*DrakkarTime.DeltaTime(),FuzzyRot*DrakkarTime.DeltaTime());
				
				if(Game.Type == Game.LEVELTYPE.Normal)
				{
					if(type != Type.UNFORSEEN)
					{
						// In a Normal level, once a fuzzy stone has been alive two seconds, a
						// coloured one signals the fuzzy tutorial and an UNFORSEEN one the bonus
						// tutorial. This happens only while tutorials are on and that tutorial's
						// flag is still false.
						if(Game.Stats.Tutorials && !Game.Stats.FuzzyTut && life >= 2)
						{
							Tree_SC.SignalFirstFuzzy(Particles);
						}
					}
					else
					{
						if(Game.Stats.Tutorials && !Game.Stats.BonusTut && life >= 2)
						{
							Tree_SC.SignalFirstBonus(Particles);
						}
					}
				}
			}
			else
			{
				Pebble.Rotate(0,direction*50f*DrakkarTime.DeltaTime(),0);
			}
			
			life+=DrakkarTime.DeltaTime();
		}
	}
	
	private void MoveDownward()
	{
		// Speed scales with both globals. Example: GameSpeed 0.8 after Game.Reset and a
		// GameSpeedMod of 0.5 from the slow bonus give 0.4 units per second.
		_transform.Translate(Game.GameSpeed*Game.GameSpeedMod*Vector3.down*DrakkarTime.DeltaTime(),Space.World);
	}
	
	private void OnTriggerEnter(Collider coll)
	{
		// A fuzzy stone is removed on contact whatever it hits, and a fuzzy coloured one also
		// counts as an error and breaks.
		if(Fuzzy)
		{
			if(type == Type.UNFORSEEN)
			{
				ExplodeUnforseen();
			}
			else
			{
				Tree_SC.GetMsg(Tree_SM.sm_messaggi.msg_error);
				Explode();
				Tree_SC.instance.Audio.AddSound(Tree_SC.instance.Sounds.StoneBreak,0);
			}
			
			_gameObject.SetActiveRecursively(false);
		}
		else
		{
			// A clear UNFORSEEN piece does nothing here and stays active. Clear coloured pieces
			// compare their type with the TargetStone on the collider.
			if(type != Type.UNFORSEEN)
			{
				collidedType = coll.GetComponent<TargetStone>().Type;
				
				if(collidedType == type)
				{
					if(Game.Type == Game.LEVELTYPE.Single_Color)
						Tree_SC.instance.currentBonusCounter++;
					else
						Tree_SC.GetMsg(Tree_SM.sm_messaggi.msg_correct);
					
					Tree_SC.instance.Play_Correct_VFX(type);
					
					_gameObject.SetActiveRecursively(false);
					
					Tree_SC.instance.Audio.AddSound(Tone,0);
				}
				else
				{
					Tree_SC.GetMsg(Tree_SM.sm_messaggi.msg_error);
					Explode();
					_gameObject.SetActiveRecursively(false);
					Tree_SC.instance.Audio.AddSound(Tree_SC.instance.Sounds.StoneBreak,0);
				}
			}
		}
	}
	
	private void Explode()
	{
		D_MainSpawner.spawn("P_Impact_LodH",_transform);
	}
	
	private void ExplodeUnforseen()
	{
		D_MainSpawner.spawn("Defuzz_FX",Particles);
	}
	

	
	public void DefuzzUnforseen()
	{
		D_MainSpawner.spawn("Defuzz_FX",Particles);
		
		// The effect spawns even for a clear piece, but the bonus is applied only once, because
		// Fuzzy is cleared first.
		if(Fuzzy)
		{
			Fuzzy = false;
			_gameObject.SetActiveRecursively(false);
			
			switch(Bonus)
			{
			case BonusType.more_50pt:
				Game.Score +=50;
				
				SetBonus("<+50pt>",3,BonusType.NONE,true);
				
				break;
				
			case BonusType.more_100pt:
				Game.Score +=100;
				
				SetBonus("<+100pt>",3,BonusType.NONE,true);
				
				break;
				
			case BonusType.more_200pt:
				Game.Score +=200;
				
				SetBonus("<+200pt>",3,BonusType.NONE,true);
				
				break;
				
			case BonusType.more_300pt:
				Game.Score +=300;
				
				SetBonus("<+300pt>",3,BonusType.NONE,true);
				
				break;
				
			case BonusType.less_100pt:
				Game.Score -=100;
				
				if(Game.Score<0)
					Game.Score = 0;
				
				SetBonus("<-100pt>",3,BonusType.NONE,false);
				
				break;
			
			case BonusType.order:
				Game.Balance +=0.2f;
				
				SetBonus("<order>",3,BonusType.NONE,true);
				
				break;
				
			case BonusType.chaos:
				// Chaos subtracts only while Balance is above -0.77: from -0.7 it drops to -0.9
				// and then stops. Order has no upper limit.
				if(Game.Balance>-0.77f)
					Game.Balance -=0.2f;
				
				SetBonus("<chaos>",3,BonusType.NONE,false);
				
				break;
			
			case BonusType.X2pt:
				Game.PointMultiplier = 2;
				
				SetBonus("<x2pt>",15,BonusType.X2pt,true);
				
				break;
				
			case BonusType.X3pt:
				Game.PointMultiplier = 3;
				
				SetBonus("<x3pt>",15,BonusType.X3pt,true);
				
				break;
				
			case BonusType.reverse:
				Game.RotDir = -1;
				
				SetBonus("<reverse>",5,BonusType.reverse,false);
				
				break;
				
			case BonusType.time_slow:
				Game.GameSpeedMod = 0.5f;
				
				SetBonus("<slow>",15,BonusType.time_slow,true);
				
				break;
				
			case BonusType.speed_up:
				Game.GameSpeedMod = 1.4f;
				
				SetBonus("<speed>",5,BonusType.time_slow,false);
				
				break;
		
			}
		}
	}
	
	/// <summary>
	/// Durations above 3 also turn on BonusTime and the ticking sound, so the point bonuses (3) do
	/// not tick while the timed ones (5 or 15) do. The parameter life is the bonus duration and
	/// hides the field of the same name. The tag selects the text from row 0 of the Bonus table.
	/// </summary>
	private void SetBonus(string tag, float life, BonusType fx,bool good)
	{
		if(life>3)
		{
			Tree_SC.instance.BonusTime = true;
			Tree_SC.instance.Audio.PlaySound(Tree_SC.instance.Sounds.TimeTic,4);
		}
		Tree_SC.instance.Audio.AddSound(good?Tree_SC.instance.Sounds.GoodBonus:Tree_SC.instance.Sounds.BadBonus);
		Tree_SC.instance.BonusActive = true;
		Tree_SC.instance.UpdateScore();
		Tree_SC.instance.BonusLife = life;
		Tree_SC.instance.BonusFX = fx;
		Tree_SC.instance.s_BonusText.SetText(DrakkarText.Tables["Bonus"][0][tag]);
		Tree_SC.instance.s_BonusText.SetColor(good?Tree_SC.instance.GoodBonusColor:Tree_SC.instance.BadBonusColor);
	}
	
	public void Defuzz()
	{
		if(type == Type.UNFORSEEN)
		{
			DefuzzUnforseen();
		}
		else
		{
			// When the effect spawns, it is parented to Particles so that it follows the stone.
			if(D_MainSpawner.spawn("Defuzz_FX",Particles))
				D_MainSpawner.instance.tr.parent = Particles;
			
			if(Fuzzy)
			{
				// Healing adds HEAL_SCORE and counts toward the healer stat and achievement only
				// in Normal levels; in other levels the stone is just cleared.
				if(Game.Type == Game.LEVELTYPE.Normal)
				{
					Game.Score+=Tree_SC.HEAL_SCORE;
					
					Game.Stats.HealedStones++;
					Achievements.CheckStoneHealer();
					Tree_SC.instance.UpdateScore();
				}
				Fuzzy = false;
				Pebble.rotation = Quaternion.identity;
				
				Tree_SC.instance.Audio.AddSound(Tree_SC.instance.Sounds.Heal);
			}
		}
	}
	
	public void MakeFuzz()
	{
		if(D_MainSpawner.spawn("Defuzz_FX",Particles))
			D_MainSpawner.instance.tr.parent = Particles;
		
		Fuzzy = true;
		Tree_SC.instance.Audio.AddSound(Tree_SC.instance.Sounds.Heal);
	}
	
	public void ChangeColor()
	{
		int index;
		// The first change takes its colour from the front stone plus this rail and marks the
		// replacement as changed. Changing an already changed piece spawns its own type again with
		// the mark cleared, so the colours alternate.
		if(!changed)
		{
			index = Tree_SC.instance.GetStoneFrom(Tree_SC.instance.frontStone)+ rail;
			
			D_MainSpawner.spawn(Tree_SC.instance.Pieces[Tree_SC.instance.CombinationTable[6+index]],_transform);
			
			D_MainSpawner.instance.tr.GetComponent<Piece>().changed = true;
		}
		else
		{
			index = (int)type;
			changed = false;
			D_MainSpawner.spawn(Tree_SC.instance.Pieces[Tree_SC.instance.CombinationTable[6+index]],_transform);
			D_MainSpawner.instance.tr.GetComponent<Piece>().changed = false;
		}
		
		D_MainSpawner.instance.tr.GetComponent<Piece>().rail = rail;
		
		// Captured before the next spawn, because the spawner's tr then points at the effect
		// instead of the new piece.
		Transform _tr = D_MainSpawner.instance.tr;
		
		if(D_MainSpawner.spawn("Defuzz_FX"))
		{
			D_MainSpawner.instance.tr.parent = null;
			
			D_MainSpawner.instance.tr.position = _tr.position;
		}
		
		_gameObject.SetActiveRecursively(false);
		Tree_SC.instance.Audio.AddSound(Tree_SC.instance.Sounds.Heal);
	}
	
	internal void PieceBroadCast()
	{
		// Every piece is subscribed, active or not, so only active ones break and play the heal
		// sound.
		if(_gameObject.active)
		{
			D_MainSpawner.spawn("Defuzz_FX",Particles);
			_gameObject.SetActiveRecursively(false);
			Tree_SC.instance.Audio.AddSound(Tree_SC.instance.Sounds.Heal,1);
		}
	}
	
	internal void ShadowMode()
	{
		_skin.SetSkin(0);
	}
	
	internal void NormalMode()
	{
		_skin.Reset();
	}
	
	public enum Type
	{
		UNO,
		DUE,
		TRE,
		QUATTRO,
		CINQUE,
		WRONG,
		UNFORSEEN
	}
	
	public enum BonusType
	{
		NONE,
		more_100pt,
		more_50pt,
		more_200pt,
		more_300pt,
		less_100pt,
		order,
		chaos,
		X2pt,
		X3pt,
		reverse,
		time_slow, 
		speed_up,
		BONUS_NUM
	}
}
