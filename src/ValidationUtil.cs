namespace DomainObjects.Contract {
	/// <summary>
	/// Validation helpers
	/// </summary>
	public class ValidationUtil {
		/// <summary>
		/// Purposely hiding the constructor so that no-one can instantiate the class
		/// because the class is stateless
		/// </summary>
		private ValidationUtil() {}

		/// <summary>
		/// True when the value is null or has no characters
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsNullOrEmpty(string value) {
			return (value == null || value.Length == 0);
		}
	}
}
