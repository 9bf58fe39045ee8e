/*
 * A generic interface for any object with a readable and writable value of the given type.
 */
using System.Security.Cryptography;

namespace Utils {
	public interface SetzbareVariable<VarType> {
		VarType Value {get;set;}
	}
}
