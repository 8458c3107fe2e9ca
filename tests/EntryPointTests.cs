/*
 * Runs the command-line entry point end to end. Each test gets a fresh temporary directory holding
 * a two-class repository XML, calls Main through Run with console output captured, and checks the
 * return code, the printed text or the generated files. xUnit builds a new instance per test and
 * disposes it afterwards, so no files are shared between tests.
 */
using System;
using System.IO;
using Xunit;

namespace DomainObjects.Tools.DomainObjectGen.Tests {
	/// <summary>
	/// Runs EntryPoint.Main as the program does and reads what it prints; every test that redirects Console stays in this class
	/// </summary>
	public class EntryPointTests : IDisposable {
		private readonly string directory = Directory.CreateTempSubdirectory().FullName;
		private readonly string repository;
		private readonly string classFile;
		private readonly string fieldFile;

		public EntryPointTests() {
			repository = Path.Combine(directory, "Repository.xml");
			classFile = Path.Combine(directory, "GeneratedPersistentClasses.cs");
			fieldFile = Path.Combine(directory, "GeneratedQueryFields.cs");
			// Two classes on different tables, so the generated field constants can show their
			// table prefixes.
			File.WriteAllText(repository, "<repository namespace=\"Shop.Domain\"><class name=\"Customer\" table=\"CUSTOMER\"><field name=\"Name\" column=\"NAME\" type=\"string\" /></class>"
				+ "<class name=\"Order\" table=\"ORDERS\"><field name=\"Total\" column=\"TOTAL\" type=\"decimal\" /></class></repository>");
		}

		public void Dispose() {
			// A recursive delete also removes any generated files.
			Directory.Delete(directory, true);
		}

		/// <summary>
		/// Runs the program, checks its result and returns what it printed
		/// </summary>
		private static string Run(int expectedResult, params string[] args) {
			StringWriter output = new StringWriter();
			TextWriter original = Console.Out;
			// Console.Out is process-wide, so it is restored in finally; otherwise a failed
			// assertion would leave later output redirected.
			Console.SetOut(output);
			try {
				Assert.Equal(expectedResult, EntryPoint.Main(args));
			} finally {
				Console.SetOut(original);
			}
			return output.ToString();
		}

		[Fact]
		public void HelpIsPrintedForTooFewArgumentsOrALoneQuestionMark() {
			Assert.Contains("USAGE", Run(0));
			Assert.Contains("USAGE", Run(0, "/?"));
		}

		[Fact]
		public void CommandLineErrorsReturnMinusOne() {
			Assert.Contains("The command line argument /repository is required", Run(-1, "/class", "a", "/field", "b"));
			// A bare argument before the named ones is rejected even though /repository is
			// present.
			Assert.Contains("Incorrect command-line specified", Run(-1, "stray", "/repository", repository, "/class", directory));
		}

		[Fact]
		public void GeneratesBothFiles() {
			Run(0, "/repository", repository, "/class", directory, "/field", directory);
			string classes = File.ReadAllText(classFile);
			string fields = File.ReadAllText(fieldFile);
			Assert.Contains("public string Name { get; set; }", classes);
			Assert.Contains("public decimal Total { get; set; }", classes);
			Assert.Contains("public const string Name = \"CUSTOMER.NAME\";", fields);
			Assert.Contains("public const string Total = \"ORDERS.TOTAL\";", fields);
		}

		[Fact]
		public void RegeneratesOnlyWhenTheRepositoryIsNewer() {
			Run(0, "/repository", repository, "/class", directory, "/field", directory);
			DateTime written = File.GetLastWriteTime(classFile);
			// Replaces the class file with a marker but restores its write time, so it still looks
			// as new as the repository and the next run must leave it alone.
			File.WriteAllText(classFile, "kept");
			File.SetLastWriteTime(classFile, written);
			Assert.Contains("up to date", Run(0, "/repository", repository, "/class", directory, "/field", directory));
			Assert.Equal("kept", File.ReadAllText(classFile));
			// With the repository now a minute newer than the class file, the next run rewrites
			// the class file.
			File.SetLastWriteTime(repository, written.AddMinutes(1));
			Assert.Contains("out of date", Run(0, "/repository", repository, "/class", directory, "/field", directory));
			Assert.Contains("partial class Customer", File.ReadAllText(classFile));
		}

		[Fact]
		public void WithoutAFieldDirectoryOnlyTheClassFileIsWritten() {
			// With /field omitted, only the class file is generated.
			Run(0, "/repository", repository, "/class", directory);
			Assert.True(File.Exists(classFile));
			Assert.False(File.Exists(fieldFile));
		}

		[Fact]
		public void MalformedRepositoryIsAnError() {
			// The unclosed element makes the XML malformed, so Main reports an error and returns
			// -1.
			File.WriteAllText(repository, "<repository>");
			Assert.Contains("An error occured", Run(-1, "/repository", repository, "/class", directory, "/field", directory));
		}
	}
}
