using System;
using System.Text;
using System.IO;
using DomainObjects.Contract;
using DomainObjects.Metadata.Tool.Generator;


namespace DomainObjects.Tools.DomainObjectGen {
	/// <summary>
	/// Domain Object Generator Command-line interface
	/// </summary>
	public class EntryPoint {
		/// <summary>
		/// Purposely hiding the constructor so that no-one can instantiate the class
		/// because the class is stateless
		/// </summary>
		private EntryPoint() {}

		/// <summary>
		/// Command-line interface to Generator
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		[STAThread]
		public static int Main(string[] args) {
			int result = -1;

			// Fewer than 4 arguments prints help and returns 0, not an error, so a bare invocation
			// does not fail the build. A lone "/?" never reaches the switch below.
			bool commandLineOk = (args != null && args.Length >= 4);

			if (!commandLineOk) {
				DisplayHelpMessage();
				result = 0;
			} else {
				try {
					string repositoryFullPath = null;
					string classDirPath = null;
					string fieldDirPath = null;
					// 0 = expecting a switch, 1/2/3 = the next value is the repository, class or
					// field path. A switch with no value after it leaves its path null, and a
					// later duplicate switch overwrites the earlier value.
					int commandState = 0;
					for(int argIndex = 0; argIndex < args.Length; argIndex++) {
						switch(args[argIndex]) {
							case "/repository":
								commandState = 1;
								break;
							case "/class":
								commandState = 2;
								break;
							case "/field":
								commandState = 3;
								break;
							case "/?":
							case "/help":
								DisplayHelpMessage();
								// "/?" mixed with other arguments only prints help and parsing
								// continues; the exit happens only when it is the sole argument.
								commandLineOk = (args.Length == 1);	//if the only command-line argument is /?...
								if (commandLineOk) {	//...exit the program
									return 0;
								}
								break;
							default:
								if (commandState == 1) {
									repositoryFullPath = args[argIndex];
									commandState = 0;
								} else if (commandState == 2) {
									classDirPath = args[argIndex];
									commandState = 0;
								} else if (commandState == 3) {
									fieldDirPath = args[argIndex];
									commandState = 0;
								} else {
									//command-line incorrect - break;
									Console.WriteLine();
									// A value with no preceding switch aborts with -1 before any
									// file is touched.
									Console.WriteLine("[DomainObjectGen] Incorrect command-line specified. Use the '/?' switch for help.");
									DisplayHelpMessage();
									return -1;
								}
								break;
						}
					}

					//Repository is required
					if (repositoryFullPath != null) {
						//Testing to see if generation needs to be done
						string classFilePath = (ValidationUtil.IsNullOrEmpty(classDirPath) ? null : Path.Combine(classDirPath, "GeneratedPersistentClasses.cs"));
						// An empty or missing directory means that file is not produced and is
						// left out of the staleness test. If both are missing, nothing is ever
						// regenerated.
						string fieldFilePath = (ValidationUtil.IsNullOrEmpty(fieldDirPath) ? null : Path.Combine(fieldDirPath, "GeneratedQueryFields.cs"));
						// Short-circuit: once the class file needs regeneration, the field file's
						// timestamps are not checked or logged. Both files are regenerated
						// together, so one stale or missing file is enough.
						if ( (classFilePath != null && GeneratedFileIsOlderThanRepositoryFile(repositoryFullPath, classFilePath)) || (fieldFilePath != null && GeneratedFileIsOlderThanRepositoryFile(repositoryFullPath, fieldFilePath)) ) {
							Console.WriteLine("[DomainObjectGen] Generated Files are out of date...generating code");
							DomainObjectGenerator.GenerateFiles(repositoryFullPath, classDirPath, fieldDirPath);
							result = 0;
						} else {
							Console.WriteLine("[DomainObjectGen] Generated Files are up to date...skipping code generation");
							result = 0;
						}
					} else {
						Console.WriteLine("[DomainObjectGen] The command line argument /repository is required.");
						DisplayHelpMessage();
						result = -1;
					}
				} catch(Exception ex) {
					// Any failure, including from the generator, becomes exit code -1 so the
					// calling build can detect it.
					Console.WriteLine("[DomainObjectGen] An error occured. Description -> " + GetExceptionMessage(ex));
					result = -1;
				}
			}

			return result;
		}
		
		/// <summary>
		/// Tests to see if the generated file is older than the repository file, using LastWriteTime
		/// Added for build performance, because we only need to regenerate classes if the repository.xml file changes
		/// </summary>
		/// <param name="repositoryFilePath"></param>
		/// <param name="pathToGeneratedFile"></param>
		/// <returns></returns>
		private static bool GeneratedFileIsOlderThanRepositoryFile(string repositoryFilePath, string pathToGeneratedFile) {
			// A missing generated file counts as out of date. The repository is not checked for
			// existence here; for a missing path GetLastWriteTime returns a fixed early date, so
			// the generated file looks newer.
			if (File.Exists(pathToGeneratedFile)) {
				//repository file time
				DateTime repositoryFileTime = File.GetLastWriteTime(repositoryFilePath);
				Console.WriteLine(string.Format("[DomainObjectGen] The Repository.xml file was last written to on {0} at {1}", repositoryFileTime.ToShortDateString(), repositoryFileTime.ToLongTimeString()));
				//generated file
				DateTime generatedFileTime = File.GetLastWriteTime(pathToGeneratedFile);
				Console.WriteLine(string.Format("[DomainObjectGen] The generated file {0} was last written to on {1} at {2}", Path.GetFileName(pathToGeneratedFile), generatedFileTime.ToShortDateString(), generatedFileTime.ToLongTimeString()));
				//repository older than generated file?
				return (generatedFileTime.CompareTo(repositoryFileTime) < 0);
			} else {
				Console.WriteLine(string.Format("[DomainObjectGen] The generated file {0} does not exist", Path.GetFileName(pathToGeneratedFile)));
				return true;
			}
		}

		/// <summary>
		/// Extracts the full exception message out for debugging purposes
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		private static string GetExceptionMessage(Exception ex) {
			StringBuilder result = new StringBuilder();
			result.Append(ex.Message);
			result.Append(ex.StackTrace);
			result.Append(Environment.NewLine);
			// Walks the whole InnerException chain, appending each message and stack trace, so the
			// root cause is printed, not just the outer wrapper.
			while (ex.InnerException != null) {
				ex = ex.InnerException;
				result.Append(ex.Message);
				result.Append(ex.StackTrace);
				result.Append(Environment.NewLine);
			}
			return result.ToString();
		}

		/// <summary>
		/// Prints out the help for the command-line
		/// </summary>
		private static void DisplayHelpMessage() {
			Console.WriteLine();
			Console.WriteLine("USAGE: ");
			Console.WriteLine("DomainObjectGen /repository <full_path_to_repository.xml_file>  /class <directory_path>  /field <directory_path>");
			Console.WriteLine("Command-line arguments:");
			Console.WriteLine("/repository  - The full path to the Repository.xml file - required");
			Console.WriteLine("/class       - The path to the directory which will contain the generated classes file - optional");
			Console.WriteLine("/field       - The path to the directory which will contain the generated query fields file - optional");
			Console.WriteLine();
		}
	}
	
}
