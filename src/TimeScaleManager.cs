/*
 * Keeps Unity's global time scale moving toward a target, keeps the FMOD music time scale in line
 * with it, measures smoothed frame rate, and builds timestamp strings. Other code sets a target
 * through the static SetTimeScale overloads. Each frame, Update moves Time.timeScale toward the
 * smaller of DesiredTimeScale and MaxTimeScale, and stops exactly on that cap. DoTimeScaleSet
 * applies each new value and chooses what to send to the music. While a scene loads or a level is
 * generated, music gets 1 unless SuperhotMaterials.DoSuperhot is set.
 */
using UnityEngine;
using FMODUnity;

public class TimeScaleManager : MonoBehaviour 
{
	public static bool ShowFPS = false;

	private const string FPSStringFormat = "#";
	private const string MSStringFormat = "#.##";
	
	private const string AudioMixerPitch = "Pitch";
	private const string AudioMixerPitchMusic = "PitchMusic";
	private const string AudioMixerPitchSounds = "PitchSounds";
	
	public static float DesiredTimeScale = 1f;
	public static float MaxTimeScale = 1f;
	public static float TransitionSpeed = 5f;
	public const float StandardFixedTimeStep = 0.025f;

	public static float CurrentFPS = 0;
	public static float CurrentSmoothFPS = 0;
	public static string CurrentSmoothFPSString = "000.00";
	public static string CurrentSmoothMSString = "00.00";

	private static float FPSAccumulatedTime = 0;
	private static int FPSAccumulatedFrames = 0;
	private static float FPSUpdateFrequency = 0.1f;

	private bool wasLoading;
	private bool wasDebugTimeChange = false;

	void OnEnable()
	{
		try 
		{
			// The "-ShowFPS" launch argument turns on the FPS and millisecond strings that
			// FPSUpdate formats.
			string[] args = System.Environment.GetCommandLineArgs ();
			if( args != null && args.Length > 0 )
			{
				for( int argidx = args.Length, i = 0; i < argidx; ++i )
				{
					if( args[ i ] == "-ShowFPS" )
					{
						ShowFPS = true;
					}
				}
			}
		}
		catch( System.Exception )
		{
			throw;
		}
	}

	void OnDisable()
	{

	}
	
	void OnDestroy()
	{
		// Resets the engine time scale, which is global and would otherwise outlive this
		// component.
		Time.timeScale = 1f;
	}

	void Update()
	{
		FPSUpdate();
		
		bool isLoading = NetSceneManager.Instance.IsLoading() || (GameManager.IsBeneath && ModuleLevelGenerator.GeneratingLevel);
		
		// During loading, DoTimeScaleSet may have sent the music 1 instead of the real scale, so
		// the music is brought back in line on the first frame after loading ends.
		if( wasLoading && !isLoading )
		{
			JALVIRIOSoundManager.SetFMODMusicTimeScale( Time.timeScale );
		}
		
		wasLoading = isLoading;
		
		// The ramp uses unscaled, unpaused time, so it never moves while paused. For example,
		// scale 1, target 0.2, an unscaled delta of 0.02 and speed 5 give a step of 0.1, so the
		// next value is 0.9.
		float maximum = Mathf.Min( DesiredTimeScale, MaxTimeScale );
		if( Time.timeScale != maximum )
		{
			float newTimeScale = Time.timeScale;
			
			if ( Time.timeScale > maximum )
			{
				newTimeScale -= ( UnscaledUnPausedDeltaTime ) * TransitionSpeed;
				if( newTimeScale < maximum )
				{
					newTimeScale = maximum;
				}
			}
			else if ( Time.timeScale < maximum )
			{
				newTimeScale += ( UnscaledUnPausedDeltaTime ) * TransitionSpeed;
				if( newTimeScale > maximum )
				{
					newTimeScale = maximum;
				}
			}
			
			DoTimeScaleSet( newTimeScale );
		}
		
	}

	public static void SetNormalTimeScale( float normalTimeScale )
	{
	}

	
	public static void SetTimeScale( float timeScale )
	{
		DesiredTimeScale = timeScale;
		DoTimeScaleSet( DesiredTimeScale );
	}	
	
	/// <summary>
	/// Only stores the target; Update then ramps toward it. The speed is the inverse of the
	/// argument, so 0.5 gives 2 per unscaled second, and 0 gives infinity, which jumps at once.
	/// </summary>
	public static void SetTimeScale( float timeScale, float transitionSpeed )
	{
		DesiredTimeScale = timeScale;
		TransitionSpeed = 1.0f/transitionSpeed;
	}

	private static void FPSUpdate()
	{
		FPSAccumulatedTime += Time.unscaledDeltaTime;
		FPSAccumulatedFrames++;
		
		if( FPSAccumulatedTime > FPSUpdateFrequency )
		{
			// Averages over windows of just over 0.1 unscaled seconds, then blends 70% of the new
			// value with 30% of the old. For example, an old value of 50 and a new value of 60
			// give 57.
			CurrentFPS = FPSAccumulatedFrames / FPSAccumulatedTime;
			CurrentSmoothFPS = CurrentSmoothFPS * 0.3f + CurrentFPS * 0.7f;
			if( ShowFPS )
			{
				CurrentSmoothFPSString = Mathf.RoundToInt( CurrentSmoothFPS ).ToString( FPSStringFormat );
				CurrentSmoothMSString = ( 1000f/CurrentSmoothFPS ).ToString( MSStringFormat );
			}

			FPSAccumulatedTime = 0;
			FPSAccumulatedFrames = 0;
		}
	}
	
	public static float UnscaledUnPausedDeltaTime
	{
		get
		{
			if( !GameManager.Paused )
			{
				return Time.unscaledDeltaTime;
			}
			
			return 0;
		}
	}

	private static void DoTimeScaleSet( float newTimeScale )
	{
		Time.timeScale = newTimeScale;
		if( !NetSceneManager.Instance.IsLoading() && !(GameManager.IsBeneath && ModuleLevelGenerator.GeneratingLevel) )
		{
			JALVIRIOSoundManager.SetFMODMusicTimeScale( Time.timeScale );
		}
		else
		{
			JALVIRIOSoundManager.SetFMODMusicTimeScale( SuperhotMaterials.DoSuperhot ? Time.timeScale : 1f );
		}
	}

	public static string GetTimeString( bool includeMilliseconds = true )
	{
		System.DateTime now = System.DateTime.Now;

		string month = now.Month.ToString();
		if( month.Length == 1 )
		{
			month = '0' + month;
		}

		string day = now.Day.ToString();
		if( day.Length == 1 )
		{
			day = '0' + day;
		}

		string hour = now.Hour.ToString();
		if( hour.Length == 1 )
		{
			hour = '0' + hour;
		}

		string minute = now.Minute.ToString();
		if( minute.Length == 1 )
		{
			minute = '0' + minute;
		}
		
		string second = now.Second.ToString();
		if( second.Length == 1 )
		{
			second = '0' + second;
		}

		string milisecondString;
		if( includeMilliseconds )
		{
			milisecondString = now.Millisecond.ToString();
			// Pads milliseconds to four digits, so 7 becomes "0007". The result has the form
			// year-MM-DD_HH-MM-SS_mmmm.
			while( milisecondString.Length < 4 )
			{
				milisecondString = '0' + milisecondString;
			}
			milisecondString = '_' + milisecondString;
		}
		else
		{
			milisecondString = "";
		}

		return string.Format( "{0}-{1}-{2}_{3}-{4}-{5}{6}", now.Year.ToString(), month, day, hour, minute, second, milisecondString );
	}
}
