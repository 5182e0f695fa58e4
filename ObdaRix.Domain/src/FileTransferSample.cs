namespace ObdaRix.Domain;
/// <summary>
/// One file transfer as the UI sees it. It holds the connection and direction the transfer
/// runs on, its name, how far it has got and what is happening with it right now. It also
/// holds how the transfer is ranked: <c>IsPrioritized</c> is its place at the head, and
/// <c>IsSlowedForPicture</c> tells whether it is held back in favour of the picture.
/// It is a record, so it is plain data compared BY VALUE. This is exactly what the publisher
/// dedup in <c>Store.Tick</c> needs, and no field can be forgotten in that comparison.
/// Batch is the file number when the user picked several files behind one prompt.
/// Done and Total are true BYTE progress, never an estimate.
/// </summary>
public sealed record FileTransferSample( int Id, InstallationId Display, FileTransferDirection Direction, string Name, int? Batch, ulong Done, ulong Total, FileTransferPhase Phase, bool IsCancellable ) {
	/// <summary>
	/// This is declared in the body, not the positional list, but it is still an instance field and
	/// so takes part in the record's value equality. It is set with an initializer or a
	/// with-expression.
	/// </summary>
	public bool IsPrioritized { get; init; }

	/// <summary>
	/// Like IsPrioritized, this field takes part in equality. Flipping it alone makes the sample
	/// differ from the previous one.
	/// </summary>
	public bool IsSlowedForPicture { get; init; }

	/// <summary>
	/// A download can always be cancelled. An upload can be cancelled only while it has not
	/// been replaced since.
	/// </summary>
	public static bool MayCancel( FileTransferDirection direction, bool replaces ) => direction == FileTransferDirection.Download || !replaces;
}
