/*
 * An IOException that carries a public handled flag, which every constructor sets along with the
 * usual message and inner exception.
 */
using System;
using System.IO;

namespace QuateVia.files
{
public class DiskFullException : IOException {

	public bool handled;
	public DiskFullException(bool handled) : base() {
		this.handled = handled;
	}

	public DiskFullException(string message, bool handled) : base(message) {
		this.handled = handled;
	}

	public DiskFullException(String message, Exception inner, bool handled) : base(message, inner) {
		this.handled = handled;
	}
}
}
