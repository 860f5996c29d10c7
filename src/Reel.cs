/*
 * Animates one slot reel built from the child ReelSymbol objects, bringing a chosen symbol to rest
 * at local y=0. Start stacks the symbols. startSpin sets the timing and the stop symbol and
 * switches the state to SPINNING. Update then runs a phase machine (SPEEDUP, SLOWDOWN, IDLEING,
 * LASTSPIN, BOUNCE) that sets velocity and moves every symbol down by it, wrapping symbols that
 * fall below the bottom. At the end the reel sets itself to FINISHED and plays stopSpinSound;
 * RandomFiller separately picks a filler symbol name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Reel : MonoBehaviour
{
    /// <summary>
    /// knownFrames and earliestTime give averageTimeDelta in Update, the mean fixed time per
    /// counted frame since Start; frames count even while the reel is not spinning.
    /// </summary>
    private int knownFrames;
    private float earliestTime;

    public float symbolHeight = 0.4f;
    public float symbolWidth = 0.4f;

    //Spin Speed Vars
    public float spinDuration = 5.6f;
    public float startDuration = 1.6f;
    public float maxSpinSpeed = 220f;
    public float idleSpinSpeed = 0.04f;
    public float minSpinSpeed = 0.015f;
    
    private float startSpinTime;
    private float peakSpinTime;
    private float stopSpinTime;
    
    public ReelState state;
    
    //Symbol Arrays
    public List<ReelSymbol> symbols = new List<ReelSymbol>();
    private ReelSymbol stopSymbol;
    
    private bool bStopNext;
    private bool lastSpin = true;
    // timed delay to slow spin for final spin
    private float idleStopTime;
    public float lastSpinSlowDownDuration = 1.75f;
    public bool bCanFinish = false;
    
    private spinStateEnum spinPhase;
    private float bottomOffset;
    private float topOffset;
    private float velocity;
    
    public AudioClip stopSpinSound;
    
    private float travelled;
    private int skipUpdates = 0;    

    void Start()
    {
        knownFrames = 0;
        earliestTime = Time.fixedTime;
        
        // Symbols are stacked upward from two heights below the origin: with symbolHeight 0.4 and
        // 10 symbols they sit at -0.8, -0.4, 0 and so on up to 2.8.
        bottomOffset = symbolHeight*-2;
        Vector3 symbolPosition = new Vector3(0f, bottomOffset,0f);
        Vector3 offsetPositionChange = new Vector3(0f, symbolHeight, 0f);
        
        foreach (Transform t in transform)
        {
            ReelSymbol s = t.GetComponent<ReelSymbol>();
            symbols.Add(s);
        }
        
        //Re-arrange Symbols. Notice Resorting and activating
        symbols.Sort();
        foreach (ReelSymbol s in symbols)
        {
            s.active = true;
            s.transform.localPosition = symbolPosition;
            symbolPosition += offsetPositionChange;
        }
        
        // With those 10 symbols topOffset is 3.2, so the wrap displacement in Update is 3.2 -
        // (-0.8) = 4.0, the height of the whole strip.
        topOffset = (symbols.Count-2) * symbolHeight;
    }

	//Update is called once per frame
    void Update()
    {
        knownFrames++;
        if (state != ReelState.SPINNING)
        {
            return;
        }
        
        float time = Time.fixedTime;

        // any movement greater than one spin cycle would be a duplicate image,
        // so symbols that fall below the bottom are wrapped by the displacement
        // required to complete one spin cycle. This is allowed to be a float
        // because we want it to keep up and allow it to end as needed for stopping
        float displacement = topOffset - bottomOffset;

        float slowTimeDelta = stopSpinTime - peakSpinTime;
        // Every move this frame uses this mean time per frame rather than the time of the current
        // frame.
        float averageTimeDelta = (time - earliestTime) / knownFrames;
        
        switch(spinPhase)
        {
            case spinStateEnum.SPEEDUP:
                if (time <= peakSpinTime)
                {
                    // Velocity grows with the square of elapsed time: 0.8 s into a 1.6 s start it
                    // is 0.25 * 220 = 55, and it reaches maxSpinSpeed at peakSpinTime.
                    velocity = ((time-startSpinTime) / startDuration);  
                    velocity *= velocity;
                    velocity *= maxSpinSpeed;
                }
                else
                {
                    spinPhase = spinStateEnum.SLOWDOWN;
                }
                break;
            case spinStateEnum.SLOWDOWN:
                if(velocity > idleSpinSpeed)
                {
                    // Falls from maxSpinSpeed toward zero over spinDuration - startDuration (4.0 s
                    // by default) until it is no longer above idleSpinSpeed; the tick that changes
                    // phase keeps the old velocity.
                    velocity = (stopSpinTime-time) / slowTimeDelta;
                    velocity *= velocity;
                    velocity *= maxSpinSpeed;
                }
                else
                {
                    spinPhase = spinStateEnum.IDLEING;
                }
                break;
            case spinStateEnum.IDLEING:
                // Waits at idle speed until the stop symbol is within one frame's travel of y=0
                // and bCanFinish is set; clearing lastSpin means the stop symbol must wrap once
                // more before LASTSPIN can end.
                if(stopSymbol.transform.localPosition.y < velocity*averageTimeDelta)
                {
                    if(stopSymbol.transform.localPosition.y > -(velocity*averageTimeDelta) && bCanFinish)
                    {
                        spinPhase = spinStateEnum.LASTSPIN;
						idleStopTime=time + lastSpinSlowDownDuration;
                        lastSpin = false;
                    }
                }
                break;
            case spinStateEnum.LASTSPIN:
                if(velocity > minSpinSpeed)
                {
                    // Eases down from idleSpinSpeed over lastSpinSlowDownDuration; once velocity
                    // is at or below minSpinSpeed and the stop symbol has wrapped, BOUNCE starts
                    // when it is again within one frame's travel of y=0.
                    velocity = (idleStopTime-time) / lastSpinSlowDownDuration;
                    velocity *= velocity;
                    velocity *= idleSpinSpeed;
                }
                else if(lastSpin)
                {
                    if(stopSymbol.transform.localPosition.y < velocity*averageTimeDelta)
                    {
                        if(stopSymbol.transform.localPosition.y > -(velocity*averageTimeDelta))
                        {
                            bStopNext = false;
                            spinPhase = spinStateEnum.BOUNCE;
                        }
                    }
                }
                break;
            case spinStateEnum.BOUNCE:
                // Velocity keeps shrinking and turns negative, moving the symbols back up; after
                // it has reached zero, the first frame with the stop symbol above 0 sets velocity
                // to y / averageTimeDelta, so the move below lands it exactly on 0.
                velocity -= (minSpinSpeed*averageTimeDelta*6);
                if(velocity <= 0)
                {
                    bStopNext=true;
                }
                if(stopSymbol.transform.localPosition.y > 0 && bStopNext)
                {
                    velocity = stopSymbol.transform.localPosition.y/averageTimeDelta;
                    state = ReelState.FINISHED;
                    SoundManager sound = SoundManager.GetInstance;
                    sound.PlaySoundNoSource(stopSpinSound, sound.GetGuiSoundVol());

                }
                break;   
        }          

        foreach (ReelSymbol s in symbols)
        {
            float y = s.transform.localPosition.y;
            y -= (velocity * averageTimeDelta);
            
            // Adding displacement keeps each symbol inside the strip; a wrap of the stop symbol
            // during LASTSPIN is what sets lastSpin again.
            while(y < bottomOffset)
            {
                if (s.name == stopSymbol.name && spinPhase == spinStateEnum.LASTSPIN && !lastSpin)
                {
                    lastSpin = true;
                }
                
                y += displacement;
            }
            
            s.transform.localPosition = new Vector3(0f, y, 0f);
        }        
    }
    
    public void startSpin(float now, ReelOutcome outcomeSymbol )
    {
        startSpinTime = now;
        peakSpinTime = now + startDuration;
        stopSpinTime = now + spinDuration;
        
        spinPhase = spinStateEnum.SPEEDUP;
        foreach(ReelSymbol r in symbols)
        {
            // The first symbol with a matching name becomes stopSymbol; if none matches,
            // stopSymbol keeps its earlier value.
            if(r.name == outcomeSymbol.symbolName)
            {
                stopSymbol = r;
                break;
            }
        }
        
        state = ReelState.SPINNING;
    }
    
    public string RandomFiller(string winningSymbol = "")
    {
        // Enable this to use the symbols ajacent to the winning symbol as a filler.
        bool useSymbolsOnWinningSymbol = false;
        if (useSymbolsOnWinningSymbol)
        {
            for (int i = 0; i < symbols.Count; ++i)
            {
                if(symbols[i].name == winningSymbol)
                {
                    if(i > 0)
                        return symbols[i-1].name;
                    if(i < symbols.Count+1)
                        return symbols[i+1].name;
                    return symbols[i].name;
                }
            }
        }
        else
        {
            //keep picking until a filler symbol comes up
            while(true)
            {
                // Random.Range with ints excludes the upper bound, so any index in the list can be
                // drawn; the loop returns only once a filler symbol is drawn.
                ReelSymbol symbol = symbols[UnityEngine.Random.Range(0, symbols.Count)];
                //should have a known symbol (not just later designers names)
                if(symbol.isFiller)
                    return symbol.name;
            }
        }
        return string.Empty;
    }
}
