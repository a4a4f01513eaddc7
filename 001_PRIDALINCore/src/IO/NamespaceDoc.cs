/*
 * Declares an empty internal class with no members or behavior.
 */
namespace PRIDALIN.Core.IO {
    class NamespaceDoc {
    }
}
