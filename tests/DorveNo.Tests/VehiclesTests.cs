/*
 * Drives the vehicle screens end to end against the fixture's in-process server. Each UI test logs
 * the seeded tester in, opens My vehicles from the menu, acts on view models through _app.Do, and
 * then checks both the pages and the vehicles stored in the server profile. The constructor gives
 * the profile a verified phone and an empty vehicle list under the server-state lock, and Dispose
 * restores the phones, empties the vehicles and clears the dialog answerer, so every test in the
 * shared "App" collection starts from the same profile. The last test calls the vehicle operations
 * directly instead of going through pages.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DorveNo.Backend;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Map.Views;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Operations.Vehicles;
using DorveNo.Phone;
using DorveNo.Vehicles.DataTemplates;
using DorveNo.Vehicles.ViewModels;
using DorveNo.Vehicles.Views;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace DorveNo.Tests
{
    /// <summary>My vehicles and the add/edit vehicle page, for the seeded tester signed in on the Login page.</summary>
    [Collection("App")]
    public class VehiclesTests : IDisposable
    {
        readonly AppFixture _app;
        readonly User _tester;
        /// <summary>
        /// Phones as seeded, deep-cloned so Dispose can put them back after the constructor
        /// replaces them; null when the profile had no Phones entry.
        /// </summary>
        readonly JsonNode _phones;

        public VehiclesTests(AppFixture app)
        {
            _app = app;
            // The server reads and writes this profile while serving the app, so all profile edits
            // and reads here lock the same State object.
            lock (app.Server.State)
            {
                // A proven phone, as the tester has after the phone check, so that the login goes home.
                _tester = app.Server.State.UserByEmail("tester@example.com");
                _phones = _tester.Profile["Phones"]?.DeepClone();
                _tester.Profile["Phones"] = new JsonArray(new JsonObject { ["id"] = "p1", ["number"] = "+32470123456", ["numberTypeEnum"] = "MOBILE", ["isVerified"] = 1 });
                // Tests start with no vehicles unless they seed their own under the lock before
                // logging in.
                _tester.Profile["Vehicles"] = new JsonArray();
            }
        }

        public void Dispose()
        {
            lock (_app.Server.State)
            {
                _tester.Profile["Phones"] = _phones;
                _tester.Profile["Vehicles"] = new JsonArray();
            }
            // Cleared so automatic dialog answers set by one test do not carry into the next.
            Dialogs.Answerer = null;
        }

        /// <summary>
        /// Returns a deep copy taken under the lock, so assertions read a detached snapshot of what
        /// the app saved rather than a node the server may still change.
        /// </summary>
        JsonArray Stored { get { lock (_app.Server.State) return (JsonArray)_tester.Profile["Vehicles"].DeepClone(); } }

        /// <summary>Starts the app, logs in on the Login page, opens My vehicles from the sliding menu.</summary>
        MyVehiclesViewModel OpenMyVehicles()
        {
            _app.Start(0);
            var login = _app.ToLogin();
            _app.Do(() => { login.SwitchLoginCommand.Execute(null); login.Email = "tester@example.com"; login.Password = "Tester123!"; });
            _app.Do(() => login.Signin.Execute(null));
            // Either home page counts as a successful login; the message names the page reached if
            // the wait times out.
            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb || _app.Page is MainPage), "home: " + _app.Page);
            return MenuMyVehicles();
        }

        MyVehiclesViewModel MenuMyVehicles()
        {
            _app.OpenMenuEntry("MyVehiclesMin");
            Assert.IsType<MyVehicles>(_app.Page);
            return _app.ViewModel<MyVehiclesViewModel>();
        }

        AddVehiclePageViewModel Form()
        {
            // Waits until VehicleFields holds exactly one child, the field set for the current
            // type, because Field and the bicycle test both read Children[0].
            Assert.True(_app.WaitFor(() => _app.Page is AddVehiclePage && ((AddVehiclePage)_app.Page).FindByName<StackLayout>("VehicleFields").Children.Count == 1));
            return _app.ViewModel<AddVehiclePageViewModel>();
        }

        /// <summary>
        /// Only valid on the add/edit page after Form has waited; otherwise Children[0] may not
        /// exist yet.
        /// </summary>
        Entry Field(string name) => ((AddVehiclePage)_app.Page).FindByName<StackLayout>("VehicleFields").Children[0].FindByName<Entry>(name);

        /// <summary>Types into an entry of the vehicle form and leaves it, as the platform reports focus.</summary>
        void Type(string entry, string text) => _app.Do(() =>
        {
            var e = (IElementController)Field(entry);
            // Setting focus on, then text, then focus off lets handlers that react to leaving the
            // entry run; in the add test the coverage list is awaited right after typing the
            // plate.
            e.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            Field(entry).Text = text;
            e.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        void Pick<T>(string list, Func<T, bool> which) where T : class
        {
            var view = _app.Page.FindByName<ListView>(list);
            // First throws when no item matches, which fails the test instead of silently
            // selecting nothing.
            _app.Do(() => view.SelectedItem = view.ItemsSource.Cast<T>().First(which));
        }

        /// <summary>
        /// Asks the list's template selector for the item's template and instantiates it, so tests
        /// compare the concrete view type each vehicle would be shown with.
        /// </summary>
        static Type Template(ListView list, object item) => ((DataTemplateSelector)list.ItemTemplate).SelectTemplate(item, list).CreateContent().GetType();

        [Fact]
        public void MyVehiclesListsTheProfilesVehiclesEachWithTheTemplateOfItsType()
        {
            // Seeds three vehicles of different types; the plate suffix is id % 10, so 901 gets
            // "1-ABC-121".
            lock (_app.Server.State)
                foreach (var (id, type, name) in new[] { (901, "CAR", "Family car"), (902, "MOTORCYCLE", "Bike trips"), (903, "E-BIKE", "Commute") })
                    _tester.Profile["Vehicles"].AsArray().Add(new JsonObject { ["Id"] = id, ["Name"] = name, ["licencePlate"] = "1-ABC-12" + id % 10, ["color"] = "Blue",
                        ["brand"] = new JsonObject { ["id"] = "VW", ["description"] = "Volkswagen" }, ["model"] = new JsonObject { ["id"] = "VW-GOLF", ["description"] = "Golf" },
                        ["vehicleTypeEntry"] = new JsonObject { ["id"] = type } });

            var vm = OpenMyVehicles();

            var list = _app.Page.FindByName<ListView>("VehiclesList");
            Assert.Equal(new[] { "Family car", "Bike trips", "Commute" }, vm.MyVehicles.Select(v => v.Name));
            // The summary joins brand description, model description and colour with " | ".
            Assert.All(vm.MyVehicles, v => Assert.Equal("Volkswagen | Golf | Blue", v.ModelAndColorStr));
            Assert.Equal(new[] { typeof(VehicleCarTemplate), typeof(VehicleMotorbikeTemplate), typeof(VehicleBicycleTemplate) }, vm.MyVehicles.Select(v => Template(list, v)));

            // Selecting a row opens the edit form for that vehicle, here the second one.
            _app.Do(() => list.SelectedItem = vm.MyVehicles[1]);
            Assert.Equal("Bike trips", Form().Name);
        }

        [Fact]
        public void AddACarWithBrandModelScannedVinPartnerAndCoverage()
        {
            var list = OpenMyVehicles();
            _app.Do(() => list.AddVehicleCommand.Execute(null));
            var form = Form();
            _app.Do(() => form.Name = "Family car");
            Type("LicencePlateEntry", "1-abc-123");
            // Coverages stays null until loaded, so the null-conditional keeps the wait false
            // until then.
            Assert.True(_app.WaitFor(() => form.Coverages?.Count == 2));
            Assert.Equal(new[] { "Road assistance Belgium", "Road assistance Europe" }, form.Coverages.Select(c => c.description));
            Assert.Equal(new[] { true, false }, form.Coverages.Select(c => c.IsCoverageValid));

            _app.Do(() => form.ChooseBrandCommand.Execute(null));
            Assert.IsType<ChooseBrand>(_app.Page);
            Pick<Brand>("listBrands", b => b.description == "Renault");
            // Picking a brand moves straight on to the model list.
            Assert.IsType<ChooseModel>(_app.Page);
            Pick<Model>("listModels", m => m.description == "Zoe");
            Assert.Equal("Renault Zoe", Form().SelectedBrand.description + " " + form.SelectedModel.description);

            // The registration certificate's code: the VIN with its first character 11 below.
            _app.Do(() => { form.ShowScanPopupCommand.Execute(null); form.StartScanCommand.Execute(null); });
            Assert.IsType<CustomScan>(_app.Page);
            _app.Do(() => ZXingScannerView.ShowCode("LVWZZZ1KZ8W123456"));
            // The scanned code replaces the manually chosen Renault Zoe: the form waits for the
            // VIN lookup to set the model.
            Assert.True(_app.WaitFor(() => form.SelectedModel?.description == "Golf"));
            Assert.Equal("WVWZZZ1KZ8W123456", Form().VINCode);
            Assert.Equal("Volkswagen", form.SelectedBrand.description);

            _app.Do(() => form.ChoosePartnerCommand.Execute(null));
            Assert.IsType<ChoosePartner>(_app.Page);
            // On the partner page the list is also named "listBrands".
            Pick<PartnerCell>("listBrands", p => p.PartnerId == 1);
            _app.Do(() => form.ValidatePartnerCommand.Execute(null));
            Assert.True(Form().Tbs);

            _app.Do(() => form.SaveCommand.Execute(null));

            var stored = Assert.Single(Stored);
            // The plate is stored as typed, in lower case; no contract number was typed, yet
            // TbsNumber is asserted, so it comes with the partner choice.
            Assert.Equal(("1-abc-123", "WVWZZZ1KZ8W123456", "VW", "VW-GOLF", "CAR", "LEASE_ONE", 1),
                ((string)stored["licencePlate"], (string)stored["vin"], (string)stored["brand"]["id"], (string)stored["model"]["id"],
                 (string)stored["vehicleTypeEntry"]["id"], (string)stored["TbsNumber"], (int)stored["TbsPartnerId"]));
            // The brand has the connected car: the new car goes on to its dongle, which this member has not.
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.ConnnectedCar.Views.LinkDongleSynevel));
            var link = _app.ViewModel<DorveNo.ConnnectedCar.ViewModels.LinkDongleSynevelViewModel>();
            Assert.Equal("1-abc-123", link.LicensePlate);
            // Declining the dongle link lands on the BellelioWeb home page.
            _app.Do(() => link.NoImeiCommand.Execute(null));
            Assert.IsType<BellelioWeb>(_app.Page);
            var shown = Assert.Single(MenuMyVehicles().MyVehicles);
            // No colour was entered, so the summary has only brand and model.
            Assert.Equal(((int)stored["Id"], "Family car", "Volkswagen | Golf"), (shown.id, shown.Name, shown.ModelAndColorStr));
            Assert.Equal(typeof(VehicleCarTemplate), Template(_app.Page.FindByName<ListView>("VehiclesList"), shown));
        }

        [Fact]
        public void ABicycleIsSavedAsTheTypeChosenWhoseTextTheFormShows()
        {
            var list = OpenMyVehicles();
            _app.Do(() => list.AddVehicleCommand.Execute(null));
            var form = Form();
            _app.Do(() => form.SelectBicycleCommand.Execute(null));
            _app.Do(() => { form.SelectBikeTypeCommand.Execute("E-BIKE"); form.Name = "Commute"; });
            // The bicycle field set is a ContentView whose content is a StackLayout; its first
            // Label shows the chosen type.
            var fields = (StackLayout)((ContentView)((AddVehiclePage)_app.Page).FindByName<StackLayout>("VehicleFields").Children[0]).Content;
            // The type id "E-BIKE" is shown as "E-bike" while the stored id stays "E-BIKE".
            Assert.Equal("E-bike", fields.Children.OfType<Label>().First().Text);
            _app.Do(() => form.SaveCommand.Execute(null));
            Assert.Equal(("Commute", "E-BIKE"), ((string)Stored.Single()["Name"], (string)Stored.Single()["vehicleTypeEntry"]["id"]));
        }

        [Fact]
        public void EditThenDeleteAVehicle()
        {
            lock (_app.Server.State)
                _tester.Profile["Vehicles"].AsArray().Add(new JsonObject { ["Id"] = 911, ["Name"] = "Old car", ["licencePlate"] = "1-XYZ-999", ["vehicleTypeEntry"] = new JsonObject { ["id"] = "CAR" } });
            var list = OpenMyVehicles();
            // Calls the edit handler directly instead of selecting the row.
            _app.Do(() => list.EditVehicleExecute(list.MyVehicles.Single()));
            var form = Form();
            Assert.True(form.IsEditMode);
            Assert.Equal("1-XYZ-999", Field("LicencePlateEntry").Text);

            _app.Do(() => { form.SelectMotorbikeCommand.Execute(null); form.Name = "Renamed bike"; form.Color = "Red"; });
            _app.Do(() => form.SaveCommand.Execute(null));
            // Id 911 survives the save, so editing updates the seeded vehicle rather than adding a
            // second one.
            Assert.Equal(("Renamed bike", "Red", "MOTORCYCLE", 911), ((string)Stored.Single()["Name"], (string)Stored.Single()["color"],
                (string)Stored.Single()["vehicleTypeEntry"]["id"], (int)Stored.Single()["Id"]));
            // The same list view model shows the rename, so it refreshes after the form saves.
            Assert.Equal("Renamed bike", Assert.Single(list.MyVehicles).Name);
            Assert.Equal(typeof(VehicleMotorbikeTemplate), Template(_app.Page.FindByName<ListView>("VehiclesList"), list.MyVehicles[0]));

            _app.Do(() => list.EditVehicleExecute(list.MyVehicles.Single()));
            // Set before the delete so the confirmation dialog is answered with its first button,
            // which goes ahead with the delete.
            Dialogs.Answerer = d => d.Buttons[0];
            form = Form();
            _app.Do(() => form.DeleteCommand.Execute(null));
            Assert.Equal("Delete this vehicle?", _app.Shell.Dialogs.Last().Message);
            Assert.Empty(Stored);
            Assert.IsType<MyVehicles>(_app.Page);
            Assert.Empty(list.MyVehicles);
        }

        [Fact]
        public void SavingNeedsAPlateAndAPartnerOrContractNumber()
        {
            var list = OpenMyVehicles();
            _app.Do(() => list.AddVehicleCommand.Execute(null));
            var form = Form();

            // With an empty form, the plate is the first thing checked.
            _app.Do(() => form.SaveCommand.Execute(null));
            Assert.Equal("Please enter the licence plate.", _app.Shell.Dialogs.Last().Message);
            // With a plate but Tbs on and no partner chosen, saving is refused for the missing
            // partner.
            _app.Do(() => { form.LicencePlate = "1-ABC-123"; form.Tbs = true; form.SaveCommand.Execute(null); });
            Assert.Equal("Please choose the partner of the contract.", _app.Shell.Dialogs.Last().Message);

            _app.Do(() => form.ChoosePartnerCommand.Execute(null));
            _app.Do(() => form.ValidatePartnerCommand.Execute(null));
            // Validating the partner page with nothing chosen and no contract number shows this
            // message and keeps the page open.
            Assert.Equal("Choose a partner or enter the contract number.", _app.Shell.Dialogs.Last().Message);
            Assert.IsType<ChoosePartner>(_app.Page);
            // None of the refused attempts reached the server.
            Assert.Empty(Stored);
        }

        [Fact]
        public async Task TheVehicleGatewayAnswersAVinLookupOnlyForAnIssuedTouringToken()
        {
            _app.Start(0);
            var token = await VehiclesOperations.GetToken("_p_");

            Assert.Equal("Golf", (await VehiclesOperations.GetVINResult(token, "WVWZZZ1KZ8W123456")).model.description);
            // An issued token gets 204 for an unknown VIN, 500 for a malformed one, and 401 when
            // the token was never issued.
            Assert.Equal(204, (await VehiclesOperations.GetVINResult(token, "WVWZZZ1KZ8W000000")).ExceptionNumber);
            Assert.Equal(500, (await VehiclesOperations.GetVINResult(token, "NOT-A-VIN")).ExceptionNumber);
            Assert.Equal(401, (await VehiclesOperations.GetVINResult("not-issued", "WVWZZZ1KZ8W123456")).ExceptionNumber);
            // Coverage comes back empty both for an unissued token and, with a valid token, for
            // this other VIN.
            Assert.Empty(await VehiclesOperations.GetTouringCoverage("not-issued", "WVWZZZ1KZ8W123456", "", "APP"));
            Assert.Empty(await VehiclesOperations.GetTouringCoverage(token, "VF1RFB00X52345678", "", "APP"));
        }
    }
}
