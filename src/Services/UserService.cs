/*
 * Manages application users over IUserRepository: it lists users that are not removed, checks
 * logins against salted HMAC-SHA512 hashes, and creates, updates and soft-deletes accounts. Update
 * and delete first ask CheckIfOnlyAdmin, so the last active admin cannot be demoted or removed.
 * Username uniqueness is checked only against users that are not removed, in the same way that
 * removed users are kept out of login.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Repositories;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public class UserService : IUserService
    {
        private readonly IUserRepository _userRepository;

        public UserService(IUserRepository userRepository)
        {
            _userRepository = userRepository;
        }

        public async Task<IEnumerable<User>> GetAllAsync()
        {
            // Only users with Removed false are returned; CheckIfOnlyAdmin counts active admins
            // from this list.
            var u = await _userRepository.GetAllByConditionAsync(w => w.Removed == false);
            return u;
        }

        public async Task<User> AuthenticateAsync(string username, string password)
        {
            // A whitespace-only password passes this check; for an existing user,
            // VerifyPasswordHash then throws ArgumentException rather than returning false.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return null;

            // Passing false leaves out removed users, so a soft-deleted account cannot log in even
            // with the right password.
            var user = await _userRepository.GetByUsernameAsync(username, false);

            // check if username exists
            if (user == null)
                return null;

            // check if password is correct
            if (!VerifyPasswordHash(password, user.PasswordHash, user.PasswordSalt) || user.Removed)
                return null;

            // authentication successful
            return user;
        }

        public async Task<User> GetByIdAsync(long id)
        {
            var u = await _userRepository.GetByIdAsync(id);
            return u;
        }

        public async Task<User> CreateAsync(User user, string password)
        {
            // validation
            if (string.IsNullOrWhiteSpace(password))
                throw new AppException("Password is required");


            // Only "admin", "user", an empty string or null are accepted; the last two become
            // "user" below.
            if (user.Role != "admin" && user.Role != "user" && user.Role != "" && user.Role != null)
                throw new AppException("Role must be 'admin' or 'user'");

            // A removed user with the same name does not block creation, because this lookup
            // leaves removed users out.
            var existingUser = await _userRepository.GetByUsernameAsync(user.Username, false);
            if (existingUser != null)
                throw new AppException("Username \"" + user.Username + "\" is already taken");

            CreatePasswordHash(password, out byte[] passwordHash, out byte[] passwordSalt);

            user.PasswordHash = passwordHash;
            user.PasswordSalt = passwordSalt;
            user.Role = string.IsNullOrEmpty(user.Role) ? "user" : user.Role;
            user.Removed = false;

            var id = await _userRepository.AddAsync(user);

            var r = await GetByIdAsync(id);
            return r;
        }

        public async Task UpdateAsync(User userParam, string password = null)
        {
            var user = await _userRepository.GetByIdAsync( userParam.Id);

            // This null check has to come before CheckIfOnlyAdmin, which reads user.Role without
            // testing for null.
            if (user == null)
                throw new AppException("User not found");

            // Throws when the target is the only active admin and the request sets Role to anything
            // but "admin"; a blank Role keeps the stored role below.
            bool check = await CheckIfOnlyAdmin(user.Id);
            // Example: with active admins A and B, demoting A passes because the check counts two
            // admins; once B is removed, the same request throws.
            if (!string.IsNullOrWhiteSpace(userParam.Role) && userParam.Role != "admin" & check)
                throw new AppException("Can't remove last Admin");

            // update username if it has changed
            if (!string.IsNullOrWhiteSpace(userParam.Username) && userParam.Username != user.Username)
            {
                // throw error if the new username is already taken
                if (await _userRepository.GetByUsernameAsync(userParam.Username, false) != null)
                    throw new AppException("Username " + userParam.Username + " is already taken");

                // Example: renaming to a name held only by a removed user succeeds, since the
                // lookup above skips removed users.
                user.Username = userParam.Username;
            }

            // update user properties if provided
            if (!string.IsNullOrWhiteSpace(userParam.FirstName))
                user.FirstName = userParam.FirstName;

            if (!string.IsNullOrWhiteSpace(userParam.LastName))
                user.LastName = userParam.LastName;

            // update password if provided
            if (!string.IsNullOrWhiteSpace(password))
            {
                // Each password change makes a fresh random salt, so both the stored hash and the
                // salt are replaced.
                CreatePasswordHash(password, out byte[] passwordHash, out byte[] passwordSalt);

                user.PasswordHash = passwordHash;
                user.PasswordSalt = passwordSalt;
            }

            if (!string.IsNullOrWhiteSpace(userParam.Role))
                user.Role = userParam.Role;

            // Updating a soft-removed user brings it back, unless an active account took its name.
            if (user.Removed && await _userRepository.GetByUsernameAsync(user.Username, false) != null)
                throw new AppException("Username " + user.Username + " is already taken");
            user.Removed = false;

            // The repository marks the whole entity Modified, so every column is saved, including
            // unchanged ones.
            await _userRepository.UpdateAsync(user);
        }

        public async Task DeleteAsync(long id)
        {
            var user = await _userRepository.GetByIdAsync(id);

            // An unknown id makes the method return without error; CheckIfOnlyAdmin is only called
            // when the user exists, because it reads that user's Role.
            bool check = user != null && await CheckIfOnlyAdmin(user.Id);
            if (check)
                throw new AppException("Can't remove last Admin");


            // The repository's RemoveAsync sets Removed instead of deleting the row.
            if (user != null)
                await _userRepository.RemoveAsync(id);

        }

        // private helper methods

        private static void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            if (password == null) throw new ArgumentNullException("password");
            if (string.IsNullOrWhiteSpace(password)) throw new ArgumentException("Value cannot be empty or whitespace only string.", "password");

            // HMACSHA512 built without a key makes a random 128-byte key, which is stored as the
            // salt; the 64-byte HMAC of the UTF-8 password is the hash, matching the lengths
            // VerifyPasswordHash checks.
            using (var hmac = new System.Security.Cryptography.HMACSHA512())
            {
                passwordSalt = hmac.Key;
                passwordHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
            }
        }

        /// <summary>
        /// Recomputes the HMAC with the stored salt as key and compares it with the stored hash in
        /// constant time; a blank password or stored values of the wrong length throw instead of
        /// returning false.
        /// </summary>
        private static bool VerifyPasswordHash(string password, byte[] storedHash, byte[] storedSalt)
        {
            if (password == null) throw new ArgumentNullException("password");
            if (string.IsNullOrWhiteSpace(password)) throw new ArgumentException("Value cannot be empty or whitespace only string.", "password");
            if (storedHash.Length != 64) throw new ArgumentException("Invalid length of password hash (64 bytes expected).", "passwordHash");
            if (storedSalt.Length != 128) throw new ArgumentException("Invalid length of password salt (128 bytes expected).", "passwordHash");

            using (var hmac = new System.Security.Cryptography.HMACSHA512(storedSalt))
            {
                var computedHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
                return CryptographicOperations.FixedTimeEquals(computedHash, storedHash);
            }
        }


        /// <summary>
        /// Returns true only when this user is an active admin and no other active admin exists.
        /// </summary>
        public async Task<bool> CheckIfOnlyAdmin(long id)
        {

            var user = await _userRepository.GetByIdAsync(id);
            if (user.Role != "admin" || user.Removed)
                return false;

            // The cast works because the repository builds this list with ToListAsync; removed
            // users are already excluded.
            var UserList = (List<User>)await GetAllAsync();

            // Example: with admins A and B both active the count is 2 and the method returns
            // false; with B removed the count is 1 and it returns true for A.
            if (UserList.FindAll(u => u.Role == "admin").Count > 1)
                return false;


            return true;
        }

    }
}
