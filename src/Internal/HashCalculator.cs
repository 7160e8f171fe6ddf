using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
	/// <summary>
	/// Calculates hash for a stream of strings.
	/// </summary>
	internal class HashCalculator : IHashCalculator, IDisposable
	{
		/// <summary>
		/// The private key generated out of the assembly public key.
		/// </summary>
		private static readonly byte[] HashPrivateKey = GetHashPrivateKey();
		/// <summary>
		/// The hash calculator.
		/// </summary>
		private readonly HashAlgorithm _hashCalculator;
		/// <summary>
		/// The all processed content.
		/// </summary>
		private readonly MemoryStream _allProcessedContent;

		/// <summary>
		/// Initializes a new instance of the <see cref="HashCalculator"/> class.
		/// </summary>
		public HashCalculator()
		{
			_hashCalculator = new SHA256Managed();
			_hashCalculator.Initialize();
			_allProcessedContent = new MemoryStream();
			// Key bytes go first; with nothing appended, the hash covers the key alone.
			_allProcessedContent.Write(HashPrivateKey, 0, HashPrivateKey.Length);
		}

		/// <summary>
		/// Gets the hash.
		/// </summary>
		/// <value>
		/// The hash.
		/// </value>
		public byte[] Hash
		{
			get
			{
				// Writes leave the position at the end; without rewinding, the hash would cover no
				// bytes.
				_allProcessedContent.Position = 0;
				this._hashCalculator.ComputeHash(_allProcessedContent);
				return this._hashCalculator.Hash;
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			_hashCalculator.Dispose();
			_allProcessedContent.Dispose();
		}

		/// <summary>
		/// Appends the content.
		/// </summary>
		/// <param name="next">The next.</param>
		public void AppendContent(byte[] next)
		{
			// Only each chunk's 32-byte SHA-256 digest is buffered, so the order of calls changes
			// the result.
			_hashCalculator.ComputeHash(next);
			var bytes = _hashCalculator.Hash;
			_allProcessedContent.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Gets the hash private key.
		/// Reads the public key and creates a private key from it.
		/// </summary>
		/// <returns>A private key byte array.</returns>
		private static byte[] GetHashPrivateKey()
		{
			List<byte> hashPrivateKey = new List<byte>();

			var assembly = typeof(HashCalculator).Assembly;
			var publicKey = assembly.GetName().GetPublicKey();
			// Fallback if the assembly is not signed.
			if(publicKey == null || publicKey.Length == 0)
			{
				// 20 doubles of 8 bytes each fill exactly 160 bytes.
				publicKey = new byte[160];
				using (var memory = new MemoryStream(publicKey))
				{
					using (var writer = new BinaryWriter(memory))
					{
						double nextValue = Math.PI;

						for (int i = 0; i < 20; ++i)
						{
							writer.Write(nextValue);
							nextValue *= Math.E;
						}
					}
				}
			}

			// i doubles each step, taking bytes 1, 2, 4, 8 and so on; a 160-byte key yields 8
			// bytes, indices 1 to 128.
			for (var i = 1; i < publicKey.Length; i += i)
			{
				hashPrivateKey.Add(publicKey[i]);
			}
			return hashPrivateKey.ToArray();
		}
	}
}
