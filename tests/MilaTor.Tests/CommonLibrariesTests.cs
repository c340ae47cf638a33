using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.Cache.Implementations;
using Common.Configuration;
using Common.Configuration.KeyValueLoaders;
using Common.Error;
using Common.Error.Exceptions;
using Common.File.Service;
using Common.MaskingValidation;
using Common.Service;
using Common.Utility;
using Microsoft.Extensions.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilaTor.Tests
{
    public class CommonLibrariesTests
    {
        [Fact]
        public void Validation_collects_normal_failures_and_rethrows_a_fatal_one()
        {
            var normal = Assert.Throws<ValidationException>(() => Validation.Ck(v =>
            {
                v.Null("first", null);
                v.NullOrEmpty("second", "");
            }));
            Assert.Contains("first", normal.Message);
            Assert.Contains("second", normal.Message);

            var fatal = Assert.Throws<FatalValidationException>(() => Validation.Ck(v => v.NullFatal("fatal", null)));
            Assert.IsAssignableFrom<FatalErrorException>(fatal);
            Validation.Ck(v => v.Null("not thrown", new object()));
        }

        [Fact]
        public void Validation_is_fatal_only_when_a_fatal_check_fails()
        {
            Assert.Throws<FatalValidationException>(() => Validation.Ck(v => { v.NullFatal("fatal", null); v.Null("normal", null); }));
            Assert.Throws<FatalValidationException>(() => Validation.Ck(v => { v.NullFatal("fatal", null); v.NullThrow("passes", "x"); }));
            Assert.Throws<ValidationException>(() => Validation.Ck(v => { v.Null("normal", null); v.NullFatal("passes", "x"); }));
            Assert.Throws<ValidationException>(() => Validation.Ck(v => { v.Null("normal", null); v.NullOrEmptyFatal("passes", "x"); }));
        }

        [Fact]
        public void ServiceReturn_is_successful_for_every_success_name_only()
        {
            Assert.True(new ServiceReturnNoRet(Constants.RetValEnum.Ok).Successful);
            Assert.True(new ServiceReturn<string>(Constants.RetValEnum.Successful, "x").Successful);
            Assert.False(new ServiceReturnNoRet(Constants.RetValEnum.Error).Successful);
            Assert.False(new ServiceReturnNoRet(Constants.RetValEnum.FATAL).Successful);
        }

        [Fact]
        public void DotNetConfig_loader_keeps_only_the_environment_section_by_leaf_name()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["production:TrainingServer"] = "http://127.0.0.1:5210/api/",
                ["production:Db:MobileDBFileName"] = "mobile.db",
                ["dev:TrainingServer"] = "http://elsewhere/",
            }).Build();

            BaseKeyValues.Reset();
            try
            {
                var keyValues = new DotNetConfigKeyValuesLoader<SectionKeyValues>(configuration)
                    .LoadKeyValues(ConfigurationConstants.ConfigurationEnum.production);

                Assert.Equal("http://127.0.0.1:5210/api/", keyValues["TrainingServer"].StringValue);
                Assert.Equal("mobile.db", keyValues["MobileDBFileName"].StringValue);
            }
            finally
            {
                BaseKeyValues.Reset();
            }
        }

        public class SectionKeyValues : BaseKeyValues { }

        [Fact]
        public void A_required_encrypted_settings_file_that_is_missing_is_reported()
        {
            Assert.Throws<FileNotFoundException>(() => new ConfigurationBuilder()
                .AddAsymmetricallyEncryptedJsonFileConfiguration(Path.Combine(Path.GetTempPath(), "missing.json.asym.ENC"), "key"));
        }

        [Fact]
        public void Masks_accept_bare_addresses_and_valid_numbers()
        {
            Assert.True(MaskBuilder<EmailValidatorMask>.Validate("ann@example.com").Valid);
            Assert.False(MaskBuilder<EmailValidatorMask>.Validate("Ann <ann@example.com>").Valid);
            Assert.Equal("(201) 555-0123", MaskBuilder<PhoneValidatorMask>.Mask("2015550123"));
            Assert.False(MaskBuilder<PhoneValidatorMask>.Validate("555").Valid);
            Assert.False(MaskBuilder<PhoneValidatorMask>.Validate("abc").Valid);
            Assert.Throws<ValidationException>(() => MaskBuilder<EmailValidatorMask>.Validate(""));
        }

        [Fact]
        public async Task A_local_file_opens_for_reading_while_another_reader_has_it_open()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "{}");
            using (var first = FileProviderFactory.Create(new Uri(path)))
            using (var second = FileProviderFactory.Create(new Uri(path)))
            {
                await first.OpenFileAsync();
                Assert.Equal("{}", new StreamReader(await second.OpenFileAsync()).ReadToEnd());
            }
            File.Delete(path);
        }

        [Fact]
        public void Memory_cache_keeps_entries_per_instance_and_checks_its_arguments()
        {
            var cache = new MemoryCacheImpl();
            cache.CreateCacheEntry("user", "ann");
            Assert.True(cache.HasCacheEntry("user"));
            Assert.Equal("ann", cache.GetCacheEntry<string>("user"));
            Assert.False(new MemoryCacheImpl().HasCacheEntry("user"));
            Assert.Throws<ValidationException>(() => cache.CreateCacheEntry("", "x"));
        }
    }
}
