// Stand-in for the Quantum web framework's Redis client: the calls the library makes, handed on
// to StackExchange.Redis against a real redis-server.
using StackExchange.Redis;
using System;
using System.Threading.Tasks;

namespace Quantum.Framework.Redis
{
    public interface IRedisClient
    {
        Task<bool> StringSetAsync(string key, string value, TimeSpan? expiry);

        Task<string> StringGetAsync(string key);

        Task<bool> KeyExpireAsync(string key, TimeSpan? expiry);
    }

    public class RedisClient : IRedisClient
    {
        private readonly Lazy<ConnectionMultiplexer> _connection;

        public RedisClient(string connectionString = "localhost:6379")
        {
            _connection = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(connectionString));
        }

        private IDatabase Database => _connection.Value.GetDatabase();

        public Task<bool> StringSetAsync(string key, string value, TimeSpan? expiry) => Database.StringSetAsync(key, value, expiry, When.Always);

        public async Task<string> StringGetAsync(string key) => await Database.StringGetAsync(key);

        public Task<bool> KeyExpireAsync(string key, TimeSpan? expiry) => Database.KeyExpireAsync(key, expiry);
    }
}
