/*
 * Maps each GameID to one edition's settings: brand, game and executable names, update host, local
 * data folder name, language, short date pattern, notices address, and the server settings for
 * sign-in, play data and logs. Some editions also redirect the error and feedback servers. The
 * constructor does all the work in one switch, where each case overwrites field defaults and
 * anything a case leaves alone keeps its initial value. Other code reads the result through the
 * static Instance, which must be assigned before use, for example before VersionInfo builds its
 * defaults from it.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using QuateVia.files;

namespace QuateVia
{
	/// <summary>
	/// An ID with no case in the constructor keeps every field default, so its auth, game and log
	/// settings stay null.
	/// </summary>
	public class LaunchConfig
	{
		/// <summary>
		/// Defaults for the name fields; a case that never assigns one keeps these, as the A and B
		/// members of the five-ID group near the end do for gameName.
		/// </summary>
		string brandName = "Ekapeli";
		string gameName = "TestGame";
		string executableName = "Ekapeli";
        /// <summary>
        /// Update host for every case that does not set its own; several cases never touch it and
        /// inherit this value.
        /// </summary>
        string updateServer = "svc01.example";
		/// <summary>
		/// Null until a case sets it; DataFolderName then falls back to the game server host or a
		/// fixed host.
		/// </summary>
		private string _dataFolderName = null;

		/// <summary>
		/// Each instance builds its own error and feedback settings here, so the cases that assign
		/// ServerName change only this configuration and keep the scheme, port 443 and path.
		/// </summary>
		ServerSettings _errorServerSettings = new ServerSettings("https", "svc02.example", 443, "error");
		ServerSettings _feedbackServerSettings = new ServerSettings("https", "svc02.example", 443, "feedback");
		/// <summary>
		/// These three stay null for editions whose case never assigns them, such as the Norwegian,
		/// Cyprus and analysis tool ones, so readers of the matching properties must expect null.
		/// </summary>
		ServerSettings _authServerSettings = null;
		ServerSettings _gameServerSettings = null;
		ServerSettings _logServerSettings = null;
		
		/// <summary>
		/// Kept by any ID whose case sets no locale.
		/// </summary>
		LanguageCode locale = LanguageCode.English_UK;
		/// <summary>
		/// Read from the machine's current culture when the object is built, so editions that set
		/// no pattern, such as the French and Brazil ones, format dates the way the user's system
		/// does.
		/// </summary>
		string shortDatePattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
		

		/// <summary>
		/// Assigned from outside; nothing in this class creates it, so it is null until set.
		/// </summary>
		public static LaunchConfig Instance {
			get;
			set;
		}
		public GameID gameID {
			get;
			private set;
		}
		/// <summary>
		/// False unless a case assigns it.
		/// </summary>
		public bool UseCommonStorage {
			get;set;
		}
		/// <summary>
		/// Only three of the Finnish and Swedish cases and the localServerPort redirect set this; all
		/// others leave it null.
		/// </summary>
		public string infoURL
        {
            get; 
			set;
        }

		public string BrandName {
			get {
					return brandName;
				}
		}
		public string GameName {
			get {
				return gameName;
			}
		}        

        /// <summary>
        /// Replaces only gameID; names, locale and servers keep the values chosen for the ID given
        /// to the constructor, so the two can disagree afterwards.
        /// </summary>
        public void SetGameID(GameID id)
        {
            this.gameID = id;
        }        

        public string ExecutableName {
			get {
				return executableName;
			}
		}

		public string UpdateServer {
			get {
				return updateServer;
			}
		}
		/// <summary>
		/// Resolved on every read in three steps: the folder a case set explicitly, else the game
		/// server's host name, else a fixed host. For example, the Esperanto edition sets no folder
		/// but has a game server, so it gets that server's host. Two Finnish editions and any
		/// unmatched ID have neither and get the fixed host.
		/// </summary>
		public string DataFolderName {

			get {
				if (!string.IsNullOrEmpty(_dataFolderName))
					return _dataFolderName;
				if (_gameServerSettings != null && !string.IsNullOrEmpty(_gameServerSettings.ServerName))
					return _gameServerSettings.ServerName;				
				return "svc02.example";
			}
		}
		/// <summary>
		/// Never null, since the error and feedback settings are created with the object.
		/// </summary>
		public ServerSettings ErrorServerSettings {
			get {
				return _errorServerSettings;
			}
		}
		public ServerSettings FeedbackServerSettings {
			get {
				return _feedbackServerSettings;
			}
		}
		public ServerSettings AuthServerSettings {
			get {
				return _authServerSettings;
			}
		}
		public ServerSettings GameServerSettings {
			get {
				return _gameServerSettings;
			}
		}
		public ServerSettings LogServerSettings {
			get {
				return _logServerSettings;
			}
		}

		public string ShortDatePattern {
			get {
				return shortDatePattern;
			}
		}
		public LanguageCode Locale {
			get {
				return locale;
			}
		}

		/// <summary>
		/// Stores the key, then lets exactly one case overwrite the defaults; there is no default
		/// branch, so an unknown key leaves every other field as initialised.
		/// </summary>
		public LaunchConfig(GameID key)
		{
			this.gameID = key;
			switch (key) {
			
			case GameID.Ekapeli_Alku:
				brandName = "Ekapeli";
				gameName = "Ekapeli-Alku";
				executableName = "Ekapeli-Alku";
                updateServer = "svc03.example";
				_dataFolderName = "svc02.example";
				locale = LanguageCode.Finnish;
				shortDatePattern = "dd.MM.yyyy";
				infoURL = "https://svc02.example/ekapelinotices3.xml";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc05.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc06.example", 443, "logclient");
				break;
			
			// Same hosts, folder and notices address as the case above; only the names and the
			// Swedish locale differ.
			case GameID.DortaLix:
				brandName = "DortaLix";
				gameName = "DortaLix";
				executableName = "DortaLix";
                updateServer = "svc03.example";
				_dataFolderName = "svc02.example";
				locale = LanguageCode.Swedish;
				shortDatePattern = "dd.MM.yyyy";
				infoURL = "https://svc02.example/ekapelinotices3.xml";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc05.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc06.example", 443, "logclient");
				break;

			case GameID.ZalnenorLearnSwedish:
				brandName = "ZalnenorLearnSwedish";
				gameName = "ZalnenorLearnSwedish";
				executableName = "ZalnenorLearnSwedish";
                updateServer = "svc03.example";
				_dataFolderName = "svc02.example";
				locale = LanguageCode.Swedish;
				shortDatePattern = "dd.MM.yyyy";
				infoURL = "https://svc02.example/ekapelinotices3.xml";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc07.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc08.example", 443, "logclient");
				break;				

			case GameID.EkapeliMaahanmuuttaja:
				brandName = "Ekapeli";
				gameName = "Ekapeli-Maahanmuuttaja";
				executableName = "Ekapeli-Maahanmuuttaja";
                updateServer = "svc03.example";
				_dataFolderName = "svc02.example";
				locale = LanguageCode.Finnish;
				shortDatePattern = "dd.MM.yyyy";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc05.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc06.example", 443, "logclient");
				break;
			
			// Keeps the default update host and notices address, and moves error and feedback to
			// the shared alternate host used by most later cases.
			case GameID.Ekapeli_englanti:
				brandName = "Ekapeli";
				gameName = "Ekapeli englanti";
				executableName = "Ekapeli-englanti";
				locale = LanguageCode.Finnish;
				shortDatePattern = "dd.MM.yyyy";
				UseCommonStorage = false;
				_dataFolderName = "grapholearn-common";
				// Chained assignment gives both error and feedback settings the same host; every
				// case that redirects them does it this way.
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc11.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc12.example", 443, "logclient");
				break;

			// Unlike the other Finnish cases, sets no date pattern, so it uses the current
			// culture's.
			case GameID.UnitTestGame:
				brandName = "Ekapeli";
				gameName = "UnitTestGame";
				executableName = "UnitTestGame";
                updateServer = "svc03.example";
				_dataFolderName = "svc02.example";
				locale = LanguageCode.Finnish;
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc13.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc14.example", 443, "logclient");
				break;

			// Both French IDs fall through to one identical configuration; gameID still records
			// which one was passed.
			case GameID.QuateVia_French:
			case GameID.QuateVia_French_2016:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn-French";
				executableName = "ZalnenorLearn-French";
				UseCommonStorage = true;
				locale = LanguageCode.French;
				_dataFolderName = "gl-french-game";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc15.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc16.example", 443, "logclient");
				break;

			// Sets only names, folder, storage and locale, so auth, game and log settings stay
			// null and the update host is the default.
			case GameID.QuateVia_Norwegian:
				brandName = "QuateVia";
				gameName = "QuateVia-Norwegian";
				executableName = "QuateVia-Norwegian";
				_dataFolderName = "svc17.example";
				UseCommonStorage = true;
				locale = LanguageCode.Norwegian_Bokmal; 
				break;

			// No date pattern is set here, so dates follow the current culture; the folder name
			// equals the game server host.
			case GameID.ZalnenorLearn_EN_US_Rime:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn-US Rime";
				executableName = "ZalnenorLearn-US Rime";
				locale = LanguageCode.English_US;
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_dataFolderName = "svc18.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc18.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc19.example", 443, "logclient");
				break;

			// Uses day/month/year with slashes; as in the next case, the folder name equals the
			// game server host.
			case GameID.QuateVia_UK_Rime_Research:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn-English-UK";
				executableName = "ZalnenorLearn-UK";
				locale = LanguageCode.English_UK;
				shortDatePattern = "dd/MM/yyyy";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_dataFolderName = "svc21.example";
				_authServerSettings = new ServerSettings("https", "svc20.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc21.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc22.example", 443, "logclient");
				break;
			case GameID.ZalnenorLearn_EN_UK_Phoneme:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn-UK-Phoneme";
				executableName = "ZalnenorLearn-UKPhoneme";
				locale = LanguageCode.English_UK;
				shortDatePattern = "dd/MM/yyyy";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_dataFolderName = "svc23.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc23.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc24.example", 443, "logclient");
				break;
			// Same folder and hosts as the earlier Finnish case with the common folder, but leaves
			// UseCommonStorage at its default instead of assigning it.
			case GameID.ZalnenorLearn_englanti_foneemi:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn englanti foneemi";
				executableName = "ZalnenorLearn-englanti-foneemi";
				locale = LanguageCode.Finnish;
				shortDatePattern = "dd.MM.yyyy";
				_dataFolderName = "grapholearn-common";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc11.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc12.example", 443, "logclient");
				break;
			// The folder is named after the game rather than a host; the servers match the US
			// English case.
			case GameID.QuateVia_Brazil:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn-Brazil";
				executableName = "ZalnenorLearn-Brazil";
				locale = LanguageCode.Portuguese_Brazil;
				_dataFolderName = "ZalnenorLearn-Brazil";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc18.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc19.example", 443, "logclient");
				break;
			
			// Six IDs share this case. The plain ID keeps the base values set first, while the
			// if-chain below gives each of the other five its own game and executable names and
			// moves all five to one shared second folder. For example, the Pretest ID ends with
			// its own game name but the same folder as ALT, Study, AllRead and T-Norm.
			case GameID.ZalnenorLearn_SwissGerman:
			case GameID.ZalnenorLearn_SwissGerman_Pretest:
			case GameID.ZalnenorLearn_SwissGerman_ALT:
			case GameID.ZalnenorLearn_SwissGerman_Study:
			case GameID.ZalnenorLearn_SwissGerman_AllRead:
			case GameID.ZalnenorLearn_SwissGerman_TNorm:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearn-SwissGerman";
				executableName = "ZalnenorLearn-SwissGerman";
				locale = LanguageCode.German;
				UseCommonStorage = false;
				_dataFolderName = "ZalnenorLearn-SwissGerman";
				
				if(key == GameID.ZalnenorLearn_SwissGerman_Pretest)
                {					
					gameName = "ZalnenorLearn-SwissGerman-Pretest";
					executableName = "ZalnenorLearn-SwissGerman-Pretest";
					_dataFolderName = "ZalnenorLearn-SwissGerman-2019";
				} 
				else if (key == GameID.ZalnenorLearn_SwissGerman_ALT) {
					gameName = "ZalnenorLearn-SwissGerman-ALT";
					executableName = "ZalnenorLearn-SwissGerman-ALT";
					_dataFolderName = "ZalnenorLearn-SwissGerman-2019";
				}
				else if(key == GameID.ZalnenorLearn_SwissGerman_Study) {
					gameName = "ZalnenorLearn-SwissGerman-Study";
					executableName = "ZalnenorLearn-SwissGerman-Study";
					_dataFolderName = "ZalnenorLearn-SwissGerman-2019";
				}
				else if (key == GameID.ZalnenorLearn_SwissGerman_AllRead) {
					gameName = "ZalnenorLearn-SwissGerman-AllRead";
					executableName = "ZalnenorLearn-SwissGerman-AllRead";
					_dataFolderName = "ZalnenorLearn-SwissGerman-2019";
				}
				else if (key == GameID.ZalnenorLearn_SwissGerman_TNorm)
                {
					gameName = "ZalnenorLearn-SwissGerman-T-Norm";
					executableName = "ZalnenorLearn-SwissGerman-T-Norm";
					_dataFolderName = "ZalnenorLearn-SwissGerman-2019";
				}

				// Runs for all six after the renames, so their servers never differ.
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc25.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc26.example", 443, "logclient");
				break;

			// Sets neither servers nor folder, so DataFolderName falls back to the fixed host.
			case GameID.ReadAll:
				brandName = "ReadAll";
				gameName = "ReadAll";
				executableName = "ReadAll";
				locale = LanguageCode.Finnish;
				UseCommonStorage = true;
				break;
				
			// Redirects error and feedback but leaves auth, game and log settings null.
			case GameID.ReadAllNewGame:
				brandName = "ReadAll";
				gameName = "ReadAllNewGame";
				executableName = "ReadAllNewGame";
				locale = LanguageCode.Finnish;
				UseCommonStorage = false;
				_dataFolderName = "ReadAllData";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				break;

			case GameID.AllReadTest:
				brandName = "AllRead";
				gameName = "AllReadTest";
				executableName = "AllReadTest";
				locale = LanguageCode.Finnish;
				shortDatePattern = "dd.MM.yyyy";
				_dataFolderName = "grapholearn-common";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc11.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc12.example", 443, "logclient");
				break;

			// Both analysis tool IDs share names and executable but use different folders; neither
			// sets servers.
			case GameID.AnalysisTool:
				brandName = "QuateVia";
				gameName = "AnalysisTool";
				executableName = "GGAnalysisTool";
				locale = LanguageCode.English_UK;
				_dataFolderName = "localhost";
				break;

			case GameID.AnalysisToolNew:
				brandName = "QuateVia";
				gameName = "AnalysisTool";
				executableName = "GGAnalysisTool";
				locale = LanguageCode.English_UK;
				_dataFolderName = "AnalysisTool";
				break;


			// Five IDs share one setup. A and B keep the default game name and this executable
			// name, C renames only the game, and D and E rename both; the ifs are independent and
			// at most one matches.
			case GameID.SanatreeniA:
			case GameID.SanatreeniB:
			case GameID.SanatreeniC:
			case GameID.SanatreeniD:
			case GameID.SanatreeniE:

				brandName = "Sanatreeni";
				executableName = "Sanatreeni";

				if (key == GameID.SanatreeniC) {
					gameName = "Sanatreeni C";
				}
				if (key == GameID.SanatreeniD) {
					gameName = "Sanatreeni D";
					executableName = "Sanatreeni D";
				}
				if (key == GameID.SanatreeniE)
                {
					gameName = "Sanatreeni E";
					executableName = "Sanatreeni E";
				}               

				// Set after the renames, so these values apply to all five IDs alike.
				updateServer = "svc03.example";
				_dataFolderName = "svc02.example";
				locale = LanguageCode.Finnish;
				shortDatePattern = "dd.MM.yyyy";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
                _gameServerSettings = new ServerSettings("https", "svc27.example", 443, "gameclient");
                _logServerSettings = new ServerSettings("https", "svc28.example", 443, "logclient");
				break;

			// The two IDs share one configuration.
			case GameID.FlareRecord:
			case GameID.Flare:
				brandName = "Flare";
				gameName = "Flare";
				executableName = "Flare";
				locale = LanguageCode.Finnish;
				UseCommonStorage = false;
				_dataFolderName = "Flare";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc29.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc30.example", 443, "logclient");
				break;

			// Has a game server but no folder, so DataFolderName returns that server's host name.
			case GameID.Monilukutaito:
				brandName = "Monilukutaito";
				gameName = "Monilukutaito";
				executableName = "Monilukutaito";
				locale = LanguageCode.Esperanto;
				UseCommonStorage = true;
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc31.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc32.example", 443, "logclient");
				break;

			// No servers and no folder, like the other Finnish case without either.
			case GameID.UnescoTanzania:
				brandName = "UnescoTanzania";
				gameName = "UnescoTanzania";
				executableName = "UnescoTanzania";
				locale = LanguageCode.Finnish;
				UseCommonStorage = true;
				break;
			
				// Only error and feedback are redirected; auth, game and log stay null.
				case GameID.ZalnenorLearnEditable:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearnEditable";
				executableName = "ZalnenorLearnEditable";
				locale = LanguageCode.English_UK;
				UseCommonStorage = false;
				_dataFolderName = "ZalnenorLearnEditable";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				break;

			// Same folder and hosts as the Finnish cases that use the common folder.
			case GameID.ZalnenorLearn_Greenland:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearnGreenland";
				executableName = "ZalnenorLearnGreenland";
				locale = LanguageCode.Kalaallisut;
				UseCommonStorage = false;
				_dataFolderName = "grapholearn-common";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				_authServerSettings = new ServerSettings("https", "svc10.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc11.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc12.example", 443, "logclient");
				break;

			// Shares the common folder but sets no auth, game or log settings.
			case GameID.ZalnenorLearn_Cyprus:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearnCyprus";
				executableName = "ZalnenorLearnCyprus";
				locale = LanguageCode.Greek;
				UseCommonStorage = false;
				_dataFolderName = "grapholearn-common";
				_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "svc09.example";
				break;
			
			
			// Own folder and game and log hosts, signing in through the same auth host as the
			// Finnish editions.
			case GameID.ZalnenorLearnFlemish:
				brandName = "ZalnenorLearn";
				gameName = "ZalnenorLearnFlemish";
				executableName = "ZalnenorLearnFlemish";
				locale = LanguageCode.Flemish;
				UseCommonStorage = false;
				_dataFolderName = "ZalnenorLearnFlemish";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc33.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc34.example", 443, "logclient");
				break;
				
				// The game name carries an ä, while the executable and folder names are written
				// without it.
				case GameID.DortaLixGarravo:
				brandName = "DortaLix";
				gameName = "DortaLix Läsflyt";
				executableName = "DortaLixGarravo";
				_dataFolderName = "DortaLixGarravo";
				UseCommonStorage = false;
				locale = LanguageCode.Swedish;
				shortDatePattern = "dd.MM.yyyy";
				_authServerSettings = new ServerSettings("https", "svc04.example", 443, "authclient");
				_gameServerSettings = new ServerSettings("https", "svc35.example", 443, "gameclient");
				_logServerSettings = new ServerSettings("https", "svc36.example", 443, "logclient");
				break;

			}
			// dev_settings.ini may point the auth, game, log, error and feedback servers and the
			// notices address at the stand-in servers on this machine, for every edition, including
			// those that have no servers.
			int localServerPort = new DevSettingsManager().LocalServerPort();
			if (localServerPort > 0) {
				// The data folder stays the one the edition's own servers gave.
				_dataFolderName = DataFolderName;
				_authServerSettings = new ServerSettings("http", "127.0.0.1", localServerPort, "authclient");
				_gameServerSettings = new ServerSettings("http", "127.0.0.1", localServerPort, "gameclient");
				_logServerSettings = new ServerSettings("http", "127.0.0.1", localServerPort, "logclient");
				_errorServerSettings = new ServerSettings("http", "127.0.0.1", localServerPort, "error");
				_feedbackServerSettings = new ServerSettings("http", "127.0.0.1", localServerPort, "feedback");
				infoURL = "http://127.0.0.1:" + localServerPort + "/notices.xml";
			}
		}

	}
}
