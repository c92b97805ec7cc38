using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.Windows.Speech;

//Keyword recognizer is found in the UnityEngine.Windows.Speech namespace. 
//It is built-in with the engine. However, the KeywordRecognizer class is designed for Windows Platforms,
//and will not be recognized on other devices.

public class SpeechRecognitionEngine : MonoBehaviour
{ 
 
    //Self-explanatory
    public List<string> keywords;
    /// <summary>
    /// keywordEvents[i] belongs to keywords[i]. Keywords past the end of the array fire no event.
    /// </summary>
    public UnityEvent[] keywordEvents;

    [Space]
    public ConfidenceLevel confidence = ConfidenceLevel.Medium ;
 
    //Built-in recognizer functionallity
    protected PhraseRecognizer recognizer; 
    
    //A last word string objetct that gets afected by the recognizer.
    protected string lastWord = "right"; 

    /// <summary>
    /// Raised with the recognized text after the keyword events have run.
    /// </summary>
    public System.Action<string> onWordDetection;

    public static SpeechRecognitionEngine current;

    private void Awake()
    {
        current = this;
    }

    private void Recognizer_OnPhraseRecognized(PhraseRecognizedEventArgs args)
    {
        lastWord = args.text;

        // Ya que lo he puesto como evento directo en el Inspector le he quitado todo el invoke y he dejado el InvokeWordEvent; publico
        InvokeWordEvent();

        onWordDetection?.Invoke(lastWord);
    }

    private void OnApplicationQuit()
    {
        StopRecognitionEngine();
    }

    private void OnDestroy()
    {
        StopRecognitionEngine();
        recognizer?.Dispose();
    }

    public void AddWordToList(string word)
    {
        // Duplicate words are ignored. New words take effect only after the next
        // InitializeRecognitionEngine, because the recognizer copies the list.
        foreach(var item in keywords)
        {
            if (item == word) return;
        }

        keywords.Add(word);
    }

    /// <summary>
    /// Call this after keywords are filled. Calling it again stops and disposes the previous
    /// recognizer before building a new one.
    /// </summary>
    public void InitializeRecognitionEngine() {
        //Asuming there is a speech engine running, clean off
        if (recognizer != null)
        {
            recognizer.Stop();
            recognizer.Dispose();
        }

        //Asuming the keywords are currently assigned
        if (keywords != null)
        {
            //Instantiate the word detector and bind it to our function
            recognizer = new KeywordRecognizer(keywords.ToArray(), confidence);
            recognizer.OnPhraseRecognized += Recognizer_OnPhraseRecognized; 

            //Start detection
            recognizer.Start();
        }
    }
 
    //We trigger this method when we detect words, looking if any events are binded to the last input.
    private void InvokeWordEvent()
    {
        // Every index whose keyword matches fires, so a duplicate entered in the Inspector fires
        // each of its events.
        for (int i = 0; i < keywords.Count; i++)
        {
            if (keywords[i] == lastWord)
            {
                if (i < keywordEvents.Length)
                {
                    keywordEvents[i].Invoke();
                }
            }
        }
    }

    void StopRecognitionEngine() {
        // Unsubscribes and stops only if the recognizer is running.
        if (recognizer != null && recognizer.IsRunning)
        {
            recognizer.OnPhraseRecognized -= Recognizer_OnPhraseRecognized;
            recognizer.Stop();
        }
    }
}
