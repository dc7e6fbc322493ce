/*
 * Startup coroutine that picks the first scene to load. After a short delay it waits for the
 * bad-word manager to finish initializing. Then, if no level was requested, it reopens the last
 * saved level or falls back to build index 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadFirstLevel : MonoBehaviour
{
    public List<Font> fontsToPreCache;

    private static readonly string kPrecacheFontGlyphsString                  = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-_+=~`[]{}|\\:;\"'<>,.?/ ";

    private System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);

        // Polls once per frame, so no scene is loaded until the word filter reports it is ready.
        while(!Crosstales.BWF.Manager.BadWordManager.initalized){
            yield return null;
        }

        if(string.IsNullOrEmpty(PersistantData.instance.levelToLoad)){
            string lastLevel = PlayerPrefsElite.GetString("lastLevel");
            // An empty saved name, "FirstScene" and "Parallax" are never reopened, and all three
            // fall back to build index 1.
            if(!string.IsNullOrEmpty(lastLevel) && lastLevel != "FirstScene" && lastLevel != "Parallax"){
                yield return Application.LoadLevelAsync(lastLevel);
            }else{
                yield return Application.LoadLevelAsync(1);
            }
        }
    }

    /// <summary>
    /// Requests every glyph in the precache string for each listed font, one character at a time,
    /// so the glyphs are already in the font textures before first use.
    /// </summary>
    private System.Collections.IEnumerator preCacheFonts(){
        foreach(Font font in fontsToPreCache){
            for(int i = 0; i < kPrecacheFontGlyphsString.Length ; ++i){
                font.RequestCharactersInTexture( kPrecacheFontGlyphsString[i].ToString() );
            }
        }

        yield return null;
    }
}
