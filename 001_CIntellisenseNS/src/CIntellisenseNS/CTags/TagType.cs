/*
 * Lists the kinds a tag can have; members count up from zero in declared order.
 */
namespace CIntellisenseNS.CTags
{
    public enum TagType
    {
        Class,
        Macro,
        Enumerator,
        Function,
        EnumMember,
        Local,
        Member,
        Namespace,
        Prototype,
        Struct,
        Typedef,
        Union,
        Variable,
        ExternVariable,

        /// <summary>
        /// This is fixed at 101, so it stays apart from the sequential kinds above.
        /// </summary>
        InvalidValue = 101
    }
}
