namespace AlbeLix.Interfaces {


	/// <summary>
	/// Setting key and value are both plain strings, whatever the stored type.
	/// </summary>
	public interface ISettingEntry {
		/// <value>The key.</value>
		string Key { get; set; }

		/// <value>The value.</value>
		string Value { get; set; }
		
	}
}
