// Example: Example <service address> <username> <password>
using System;
using System.Threading.Tasks;
using Authenticator;

namespace Example
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Needs three arguments (address, username, password); fewer makes the args indexing
            // throw. The address is stored before the manager is created and initialised.
            Constants.DOMAIN = args[0];
            var authManager = new AuthManager();
            authManager.Init();
            Console.WriteLine(await authManager.Login(args[1], args[2]));
            // The sign-in state is printed before and after Logout, so both states show.
            Console.WriteLine(authManager.IsAuthenticated());
            authManager.Logout();
            Console.WriteLine(authManager.IsAuthenticated());
        }
    }
}
