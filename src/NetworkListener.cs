/*
 * Declares the single callback through which transfer code reports events as three untyped
 * arguments.
 */
namespace ZaldeNex {
	public interface NetworkListener {
		void NetworkEvent(object obj1, object obj2, object obj3);
	}
}
