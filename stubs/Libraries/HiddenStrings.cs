// Stand-in for the obfuscator's hidden-string table that LicenseCode reads its strings from. Nothing is
// decoded: each number gives a token built from it, such as "#17332", which never equals a device id,
// a settings key the licence server wrote or an address. The licence check therefore stays failed and
// activation reaches no server.
namespace h
{
    public static class av
    {
        public static string ari(int n)
        {
            return "#" + n;
        }
    }
}
