/// <summary>
/// Keeps the language the game's texts and localized images are shown in, as a two-letter code.
/// English is the only language the game carries strings for.
/// </summary>
public class LanguageController
{
	private static LanguageController s_Instance;

	private string m_CurrentLanguage = "en";

	public static LanguageController GetInstance()
	{
		if( s_Instance == null )
		{
			s_Instance = new LanguageController();
		}
		return s_Instance;
	}

	public string GetCurrentLanguage()
	{
		return m_CurrentLanguage;
	}
}
