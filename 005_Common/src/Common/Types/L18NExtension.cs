namespace Common.Types
{
    /// <summary>
    /// Translation of terms written as strings: "my.term".T(1, 2) (see L18N).
    /// </summary>
    public static class L18NExtension
    {
        public static string T(this string term, params object[] objects)
        {
            return L18N.T(term, objects);
        }

        /// <summary>
        /// A random variant of the serial {baseTerm}.1, {baseTerm}.2, ... translated.
        /// </summary>
        public static string T_RandomOfSerial(this string baseTerm, params object[] objects)
        {
            return L18N.T_RandomOfSerial(baseTerm, 1, objects);
        }

        public static string Expr(this string expr)
        {
            return L18N.Expr(expr);
        }

        public static string ExprOrT(this string str)
        {
            return L18N.ExprOrT(str);
        }
    }
}
