/*
 * Holds the app's shared in-memory state for addresses and for the last choices made on pages, and
 * copies parts of it into SecureStorage. The five address properties hold the current default
 * address. MyLocations holds the saved addresses loaded through AddressService, and
 * ConstructListAddress copies that list into a picker collection, adding the default address and
 * an ALL entry when allowed. AddAddress saves new addresses to the database and rebuilds
 * MyLocations, while WriteNewDefaultAddress changes the default and its stored copy. Many methods
 * are async void: they run until their first await and then return, so callers cannot wait for
 * them to finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Abfallkalender.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Linq;
using Abfallkalender.ViewModels;
using Abfallkalender.Settings.Implementation;



namespace Abfallkalender.Services
{
    /// <summary>
    /// Of the properties here, only the five address properties raise OnPropertyChanged from
    /// BaseViewModel; the others change without notification.
    /// </summary>
    public class DataService : BaseViewModel
    {
        /// <summary>
        /// All backing strings start as "" and their setters turn null into "", so the getters
        /// never return null and the .Length checks and equality tests below can rely on that.
        /// </summary>
        private string street = "";
        private string houseNumber = "";
        private string houseNumberExtra = "";
        private string houseNumberEnd = "";
        private string houseNumberExtraEnd = "";
        private string gUID = "";
        private string myToken = "";

        private bool isTokenChanged = false;
        private string oldTokenn = "";
        private string acceptedShareData = "";
        private bool isMultiAddress = false;

        private ObservableCollection<LocalAddressMvvm> myLocations;

        //maximum addresses allowed
        public int MaxAddressesAllowed { get; set; } = 100;

        /// <summary>
        /// Turns null into "" and raises a change notification on every set, even when the value is
        /// the same.
        /// </summary>
        public string Street
        {
            get { return street; }
            set
            {

                if (value == null)
                {
                    value = "";
                }

                street = value;

                OnPropertyChanged("Street");

            }
        }

        public string HouseNumber
        {
            get { return houseNumber; }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                houseNumber = value;

                OnPropertyChanged("HouseNumber");

            }
        }

        public string HouseNumberExtra
        {
            get { return houseNumberExtra; }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                houseNumberExtra = value;

                OnPropertyChanged("HouseNumberExtra");

            }
        }

        public string HouseNumberEnd
        {
            get { return houseNumberEnd; }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                houseNumberEnd = value;

                OnPropertyChanged("HouseNumberEnd");

            }
        }

        public string HouseNumberExtraEnd
        {
            get { return houseNumberExtraEnd; }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                houseNumberExtraEnd = value;

                OnPropertyChanged("HouseNumberExtraEnd");

            }
        }

        //max option all
        public int MaxAddressesSupportedForOption_ALL = 20;
        
        /// <summary>
        /// This is the marker street of the ALL picker entry. The WriteNewDefault methods ignore an
        /// address with this street, and DeleteOptionAll removes entries that carry it.
        /// </summary>
        public string AllStringName { get; set; } = "- ALLE -";
    

        /// <summary>
        /// Both the getter and the setter turn null into "". Unlike the address properties, this
        /// raises no change notification.
        /// </summary>
        public string GUID
        {
            get
            {
                if (gUID == null)
                {
                    gUID = "";
                }

                return gUID;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                gUID = value;



            }
        }

        /// <summary>
        /// Same null-to-"" rule as GUID.
        /// </summary>
        public string MyToken
        {
            get
            {
                if (myToken == null)
                {
                    myToken = "";
                }

                return myToken;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                myToken = value;



            }
        }

        /// <summary>
        /// A plain in-memory flag; it is not persisted.
        /// </summary>
        public bool NewTokenWasGeneratedInSession { get => isTokenChanged; set => isTokenChanged = value; }

        /// <summary>
        /// Same null-to-"" rule as GUID; the backing field is named oldTokenn.
        /// </summary>
        public string OldToken
        {
            get
            {
                if (oldTokenn == null)
                {
                    oldTokenn = "";
                }

                return oldTokenn;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                oldTokenn = value;
            }
        }

        /// <summary>
        /// Same null-to-"" rule as GUID.
        /// </summary>
        public string AcceptedShareData
        {
            get
            {
                if (acceptedShareData == null)
                {
                    acceptedShareData = "";
                }

                return acceptedShareData;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                acceptedShareData = value;
            }
        }

        /// <summary>
        /// Memory only. SetIsMultiAddress also persists the value, but AddAddress sets this
        /// property directly.
        /// </summary>
        public bool IsMultiAddress { get => isMultiAddress; set => isMultiAddress = value; }



        /// <summary>
        /// Sets memory before the first await, so callers see the new value right away. The stored
        /// value is "1" for true and "" for false under "MultiAddresses", and a failed storage
        /// write is ignored.
        /// </summary>
        public async void SetIsMultiAddress(bool v)
        {
            IsMultiAddress = v;


            try
            {
                if (v == true)
                {
                    await SecureStorage.SetAsync("MultiAddresses", "1");
                }
                else
                {
                    await SecureStorage.SetAsync("MultiAddresses", "");
                }
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// Can only switch the flag on: any non-empty stored value gives true, and a missing or
        /// empty value leaves the current value as it is. Unlike the setter, this method has no
        /// try/catch around storage.
        /// </summary>
        public async void GetIsMultiAddress()
        {
            var myPropertyFromStorage = await SecureStorage.GetAsync("MultiAddresses");

            if (myPropertyFromStorage != null)
            {
                if (myPropertyFromStorage.Length > 0)
                {
                    IsMultiAddress = true;

                }

            }
        }
        
        // state if the address was changed -> reload addresmainpage
        public bool NeedReloadAddressPage { get; set; }
          

        //get and set appointments from several pages
        public ObservableCollection<Appointment> Items { get; set; }

        //get and set the last option selected
        public SettingsRepository SettingsRepository { get; set; }

        /// <summary>
        /// Not filled by this class; other code assigns it.
        /// </summary>
        public List<WasteType> PreLoadWasteTypes { get; set; }
        
        
        
        
        //states for faster reload pages
        public bool NeedReloadStartPage { get; set; } = true;
        /// <summary>
        /// All reload flags start as true, so each page loads on its first visit; other code is
        /// expected to reset them.
        /// </summary>
        public bool NeedReloadAppointmentsPage { get; set; } = true;
        public bool NeedReloadCalenderPage { get; set; } = true;
        public bool NeedReloadNotificationPage { get; set; } = true;

        /// <summary>
        /// SettingsRepository is created here for each DataService instance.
        /// </summary>
        public DataService()
        {
            SettingsRepository = new SettingsRepository();

        }

        /// <summary>
        /// The list is created on first read, so the getter never returns null. Assigning null
        /// makes the next read create a new empty list.
        /// </summary>
        public ObservableCollection<LocalAddressMvvm> MyLocations
        {
            get
            {
                if (myLocations == null)
                {
                    myLocations = new ObservableCollection<LocalAddressMvvm>();
                }

                return myLocations;
            }
            set
            {
                myLocations = value;
            }
        }

        //'write new local address in memory
        public void WriteNewDefaultGlobal(LocalAddressMvvm myNewAddress)
        {
            // Does the same as the first part of WriteNewDefaultAddress but touches only memory.
            // The ALL marker is ignored, and an empty Street clears all five fields.
            if (myNewAddress.Street == AllStringName)
            {
                return;
            }
            if (myNewAddress.Street.Length > 0)
            {
                Street = myNewAddress.Street;
                HouseNumber = myNewAddress.HouseNumber;
                HouseNumberExtra = myNewAddress.HouseNumberExtra;
                HouseNumberEnd = myNewAddress.HouseNumberEnd;
                HouseNumberExtraEnd = myNewAddress.HouseNumberExtraEnd;
            }
            else
            {
                Street = "";
                HouseNumber = "";
                HouseNumberExtra = "";
                HouseNumberEnd = "";
                HouseNumberExtraEnd = "";

            }
        }



        /// <summary>
        /// Copies the selection's Guid, waste type, hour and days to SecureStorage, or clears all
        /// four when LA is null. GUID is updated in memory before the storage writes begin.
        /// </summary>
        public async void SetNotificationsOrNUllInfosInApp(LocalAddressMvvm LA)
        {
            if (LA != null)
            {
                GUID = LA.Guid;
                await SecureStorage.SetAsync("Guid", LA.Guid);
                await SecureStorage.SetAsync("WasteType", LA.WasteTypeSelected);
                await SecureStorage.SetAsync("WasteHour", LA.WasteHour);
                await SecureStorage.SetAsync("WasteDays", LA.WasteDays);

            }
            else
            {
                GUID = "";
                await SecureStorage.SetAsync("Guid", "");
                await SecureStorage.SetAsync("WasteType", "");
                await SecureStorage.SetAsync("WasteHour", "");
                await SecureStorage.SetAsync("WasteDays", "");
            }
        }


        //write new local address in memory and secured memory
        public async Task WriteNewDefaultAddress(LocalAddressMvvm myNewAddress, bool AddMeInMylistIfNotExist, bool OnlySetNewDefaultAddress)
        {
            // The ALL marker never becomes the default address, and MyLocations stays as it is.
            if (myNewAddress.Street == AllStringName)
            {
                return;
            }

            // A non-empty street copies all five fields into memory and under matching
            // SecureStorage keys. An empty street clears all five in both places.
            if (myNewAddress.Street.Length > 0)
            {
                Street = myNewAddress.Street;
                HouseNumber = myNewAddress.HouseNumber;
                HouseNumberExtra = myNewAddress.HouseNumberExtra;
                HouseNumberEnd = myNewAddress.HouseNumberEnd;
                HouseNumberExtraEnd = myNewAddress.HouseNumberExtraEnd;

                await SecureStorage.SetAsync("Street", myNewAddress.Street);
                await SecureStorage.SetAsync("HouseNumber", myNewAddress.HouseNumber);
                await SecureStorage.SetAsync("HouseNumberExtra", myNewAddress.HouseNumberExtra);
                await SecureStorage.SetAsync("HouseNumberEnd", myNewAddress.HouseNumberEnd);
                await SecureStorage.SetAsync("HouseNumberExtraEnd", myNewAddress.HouseNumberExtraEnd);
            }
            else
            {
                Street = "";
                HouseNumber = "";
                HouseNumberExtra = "";
                HouseNumberEnd = "";
                HouseNumberExtraEnd = "";
                await SecureStorage.SetAsync("Street", "");
                await SecureStorage.SetAsync("HouseNumber", "");
                await SecureStorage.SetAsync("HouseNumberExtra", "");
                await SecureStorage.SetAsync("HouseNumberEnd", "");
                await SecureStorage.SetAsync("HouseNumberExtraEnd", "");
            }

            // With OnlySetNewDefaultAddress true, the method stops after setting the default.
            // Otherwise AddMeInMylistIfNotExist chooses between two paths: append the address to
            // MyLocations if it is missing, or replace MyLocations with only this address.
            if (!OnlySetNewDefaultAddress)
            {
                if (AddMeInMylistIfNotExist)
                {
                    //for 2 adresses handling
                    bool IsInListAdd = false;

                    // Compares all five fields and only sets a flag, so several matches give the
                    // same result as one.
                    foreach (LocalAddressMvvm element in MyLocations)
                    {
                        if (element.Street == myNewAddress.Street && element.HouseNumber == myNewAddress.HouseNumber && element.HouseNumberExtra == myNewAddress.HouseNumberExtra  && element.HouseNumberEnd == myNewAddress.HouseNumberEnd && element.HouseNumberExtraEnd == myNewAddress.HouseNumberExtraEnd)
                        {
                            IsInListAdd = true;
                        }
                    }
                    if (!IsInListAdd)
                    {


                        //load data from sql
                        var database = await AddressService.Instance;

                        // A null service means the database could not be opened; in that case
                        // nothing is added.
                        if (database != null)
                        {
                            // This lookup may delete and re-insert duplicate rows. The entry added
                            // is built from the database row and not from myNewAddress, so an
                            // address without a row is never appended.
                            var databaseResult = await database.GetOneAdressAsync(myNewAddress);

                            if (databaseResult != null)
                            {
                                MyLocations.Add(new LocalAddressMvvm(databaseResult));
                            }

                        }

                    }


                }
                else
                {
                    MyLocations.Clear();
                    MyLocations.Add(myNewAddress);
                }
            }


        }




        //this is called at firstpage when loading -> construct the addresslist with current storage
         //this will construct the list of all local addresses from memory
         //addmy current location to list if not existing
         //special last entry is option ALL if conditions exist
        public async Task<bool> ConstructAddress(ObservableCollection<LocalAddressMvvm> xMyAddresses, bool IsFirsTime, bool TryOptionALLAddresses)
        {


            // On the first call this reloads the saved addresses. Two or more rows turn
            // multi-address mode on and replace MyLocations with the rows. Zero or one row turns
            // it off and leaves MyLocations unchanged. If the service is null it returns false
            // before any picker list is built.
            if (IsFirsTime)
            {

             
                var database = await AddressService.Instance;

                if (database != null)
                {
                    
                    var databaseResult = await database.GetAllAddressAsync();

                    if (databaseResult != null)
                    {
                        //two or more local addresses are stored
                        if (databaseResult.Count() > 1)
                        {
                            // SetIsMultiAddress sets IsMultiAddress before its first await, so
                            // ConstructListAddress below already sees the new value even though
                            // this call is not awaited.
                            SetIsMultiAddress(true);
                               
                            MyLocations.Clear();
                            //write every address in local address list
                            foreach (var element in databaseResult)
                            {
                                MyLocations.Add(new LocalAddressMvvm(element));
                            }

                        }
                        else
                        {
                            
                            SetIsMultiAddress(false);
                        }

           

                    }

                }
                else
                {
                    SetIsMultiAddress(false);
                    return false;
                }
            }


            // Passes the current default as the given address with ValideAddreseAlreadyExist
            // false, so only the default-address step and the ALL step apply.
            ConstructListAddress(Street, HouseNumber, HouseNumberExtra, HouseNumberEnd, HouseNumberExtraEnd, xMyAddresses, false, TryOptionALLAddresses);

            return true;
        }


        //er coonstuct the list for the picked page
        //myLocations -> all local addresses from memory and one additional address in the xMyAddresses list
        //fill picklist xMyAddresses
        public bool ConstructListAddress(string myStreet, string myHouseNumber, string myHouseNumberStartExtra, string myHouseNumberEnd, string myHouseNumberExtraEnd, ObservableCollection<LocalAddressMvvm> MyAddresses, bool ValideAddreseAlreadyExist, bool TryOptionALLAddresses)
        {
            // Fills the picker collection in this order: copies of MyLocations, then the given
            // address, then the current default, then the ALL entry, each added only when its
            // condition holds. It always returns true.
            bool currentAddressListed = false;
            bool givenAddressListed = false;

            // A null MyAddresses is replaced by a new collection that only this call can see. A
            // non-null one is cleared and refilled in place.
            if (MyAddresses == null)
            {
                MyAddresses = new ObservableCollection<LocalAddressMvvm>();
            }
            else
            {
                MyAddresses.Clear();
            }

            //copie in new AddressList
            foreach (var local in MyLocations)
            {
                MyAddresses.Add(local);

            }

            //check if myadress(street, housenumber, housenumberextra) exist in Addresslist
            //if exect dont add in addresslist
            foreach (var local in MyAddresses)
            {
                // Compares against the default held in the properties, not against the parameters.
                if (local.Street == Street && local.HouseNumber == HouseNumber && local.HouseNumberExtra == HouseNumberExtra && local.HouseNumberEnd == HouseNumberEnd && local.HouseNumberExtraEnd == HouseNumberExtraEnd)
                {
                    currentAddressListed = true;
                }

            }

            //add new Address at the end
            if (ValideAddreseAlreadyExist)
            {
                // Only when ValideAddreseAlreadyExist is true is the given address from the
                // parameters checked and appended, provided it is missing and myStreet is
                // non-empty.
                foreach (var local in MyAddresses)
                {
                    if (local.Street == myStreet && local.HouseNumber == myHouseNumber && local.HouseNumberExtra == myHouseNumberStartExtra && local.HouseNumberEnd == myHouseNumberEnd && local.HouseNumberExtraEnd == myHouseNumberExtraEnd)
                    {
                        givenAddressListed = true;
                    }

                }

                if (givenAddressListed == false && myStreet.Length > 0)
                {
                    MyAddresses.Add(new LocalAddressMvvm { Street = myStreet, HouseNumber = myHouseNumber, HouseNumberExtra = myHouseNumberStartExtra, HouseNumberEnd = myHouseNumberEnd, HouseNumberExtraEnd = myHouseNumberExtraEnd, Name = "" });

                }
            }


            //add last address in memory
            if (currentAddressListed == false && myStreet.Length > 0)
            {
                // currentAddressListed was set before the step above, so it reflects only the
                // copies taken from MyLocations. The guard tests myStreet, while the entry added
                // is built from the properties.
                MyAddresses.Add(new LocalAddressMvvm { Street = Street, HouseNumber = HouseNumber, HouseNumberExtra = HouseNumberExtra, HouseNumberEnd = HouseNumberEnd, HouseNumberExtraEnd = HouseNumberExtraEnd, Name = "" });
            }

            //add option all if conditions are valid
            if (MyLocations.Count <= MaxAddressesSupportedForOption_ALL && IsMultiAddress)
            {
                if (TryOptionALLAddresses)
                {
                    MyAddresses.Add(new LocalAddressMvvm { Street = AllStringName, HouseNumber = "", HouseNumberExtra = "", HouseNumberEnd = "", HouseNumberExtraEnd = "", Name = AllStringName });
                }
            }

            return true;

        }

        //delete option all before switch to 2 addresses mode // address will not convert in normal mode
        public void DeleteOptionAll(ObservableCollection<LocalAddressMvvm> MyAddresses)
        {
            // Iterates over ToList copies so that Remove does not change the collection being
            // enumerated. Every marker entry is removed from both lists.
            foreach (var element in MyLocations.ToList())
            {
                if (element.Street == AllStringName)
                {
                    MyLocations.Remove(element);
                }
            }
            if (MyAddresses != null)
            {
                foreach (var element in MyAddresses.ToList())
                {
                    if (element.Street == AllStringName)
                    {
                        MyAddresses.Remove(element);
                    }
                }
            }
        }

        //in main address page push b utton add address (global)
        //or in picker + in main address page push button add address (backroung thread in viewmodel)
        public async void AddAddress(string myStreet, string myHouseNumber, string myHouseNumberStartExtra, string myHouseNumberEnd, string myHouseNumberExtraEnd, ObservableCollection<LocalAddressMvvm> MyAddresses, bool IsAdditionalAddress)
        {
            // When IsAdditionalAddress is true, the address is saved to the database and
            // MyLocations is rebuilt from it. When false, the address becomes the only location
            // and is also kept in PendingToEnterInSql. Either way the picker list is rebuilt at
            // the end if one is given.
            if (IsAdditionalAddress)
            {
                //load data from sql
                var database = await AddressService.Instance;

                if (database != null)
                {
                    LocalAddress NewlocalAddress = new LocalAddress()
                    {
                        Street = myStreet,
                        HouseNumber = myHouseNumber,
                        HouseNumberExtra = myHouseNumberStartExtra,
                        HouseNumberEnd = myHouseNumberEnd,
                        HouseNumberExtraEnd = myHouseNumberExtraEnd
                    };


                    //for option older than 3.0.0 : switch from unic to multi address mode
                    //sql database new and old address is empty
                    //local address list empty
                    //migrate old address in in addresslist and database
                    if (PendingToEnterInSql != null)
                    {
                        // The pending address is saved only when the table is empty, the address
                        // is not already in it and its street is non-empty. PendingToEnterInSql is
                        // cleared whether or not it was saved.
                        var PendingExistInDB = await database.ExistItemsAsync(PendingToEnterInSql);
                        if (await database.GetCounterAddressAsync() == 0 && !PendingExistInDB & !String.IsNullOrEmpty(PendingToEnterInSql.Street))
                        {
                            await database.SaveAddress(PendingToEnterInSql);

                        }

                        PendingToEnterInSql = null;
                    }
                    //end handling option old versions
                    
                    
                    
                    if (!await database.ExistItemsAsync(NewlocalAddress))
                    {
                        // An exact match on all five fields is not inserted again, so adding the
                        // same address twice leaves one row.
                        await database.SaveAddress(NewlocalAddress);
                    }


                    //reconstruct local addresslist
                    MyLocations.Clear();
                    // More than one row gives multi mode and refills MyLocations, and the default
                    // fields stay unchanged. One row or none makes the new address the default and
                    // the only entry in MyLocations.
                    var databaseResult = await database.GetAllAddressAsync();

                    if (databaseResult != null)
                    {
                        //when one ore more addresses are stored in addresslist (databaseresult) -> multi address mode
                        if (databaseResult.Count > 1)
                        {
                            IsMultiAddress = true;


                            //write every address in MyLocations
                            foreach (var element in databaseResult)
                            {
                                MyLocations.Add(new LocalAddressMvvm(element));
                            }




                        }
                        else
                        {
                            //this is the case for one address stored
                            IsMultiAddress = false;

                            // With AddMeInMylistIfNotExist false, it clears MyLocations and puts
                            // back only this address.
                            await WriteNewDefaultAddress(new LocalAddressMvvm
                            {
                                Street = myStreet, HouseNumber = myHouseNumber, HouseNumberExtra = myHouseNumberStartExtra,
                                HouseNumberEnd = myHouseNumberEnd, HouseNumberExtraEnd = myHouseNumberExtraEnd, Name = ""
                            }, false, false);


                        }

                    }
                    else
                    {
                        //this is the case for one address stored
                        IsMultiAddress = false;

                        // This is the same single-address handling used when the row list is null.
                        await WriteNewDefaultAddress(new LocalAddressMvvm
                        {
                            Street = myStreet, HouseNumber = myHouseNumber, HouseNumberExtra = myHouseNumberStartExtra,
                            HouseNumberEnd = myHouseNumberEnd, HouseNumberExtraEnd = myHouseNumberExtraEnd, Name = ""
                        }, false, false);
                    }
                        

                    
                }
                else
                {
                    // If the database could not be opened, the address is kept only as the default
                    // and the only location.
                    IsMultiAddress = false;

                    await WriteNewDefaultAddress(new LocalAddressMvvm
                    {
                        Street = myStreet, HouseNumber = myHouseNumber, HouseNumberExtra = myHouseNumberStartExtra,
                        HouseNumberEnd = myHouseNumberEnd, HouseNumberExtraEnd = myHouseNumberExtraEnd, Name = ""
                    }, false, false);
                }

            }
            else
            {
                //for handling old not updated version < 3.0.0
                await WriteNewDefaultAddress(new LocalAddressMvvm
                {
                    Street = myStreet, HouseNumber = myHouseNumber, HouseNumberExtra = myHouseNumberStartExtra,
                    HouseNumberEnd = myHouseNumberEnd, HouseNumberExtraEnd = myHouseNumberExtraEnd, Name = ""
                }, false, false);
                
                //pending address, write into sql when new version installed
                PendingToEnterInSql = new LocalAddress()
                {
                    Street = myStreet,
                    HouseNumber = myHouseNumber,
                    HouseNumberExtra = myHouseNumberStartExtra,
                    HouseNumberEnd = myHouseNumberEnd,
                    HouseNumberExtraEnd = myHouseNumberExtraEnd
                };
                
                //end handling old not updated version < 3.0.0
                
            }

                

            
            
            //only in asynctask operation
            //update addresslist (picker) option
            if (MyAddresses != null)
            {
                // Rebuilds the picker with the current default as the given address and without
                // the ALL entry, because TryOptionALLAddresses is false.
                ConstructListAddress(Street, HouseNumber, HouseNumberExtra, HouseNumberEnd, HouseNumberExtraEnd, MyAddresses, true, false);



            }
                





        }



        /// <summary>
        /// Set when an address is added with IsAdditionalAddress false. It is used and cleared by
        /// the next AddAddress call with IsAdditionalAddress true that reaches the database.
        /// </summary>
        public LocalAddress PendingToEnterInSql;



        private int lastOptionStart = 0;
        public int LastOptionStart { get => lastOptionStart; set => lastOptionStart = value; }
        
        
        
        /// <summary>
        /// Reads "LOSP": a parsable value such as "3" gives 3, and "x" or an empty string gives -1.
        /// A missing key leaves the current value, which starts at 0.
        /// </summary>
        public async void GetLastOptionStart()
        {

            var myPropertyFromStorage = await SecureStorage.GetAsync("LOSP");

            if (myPropertyFromStorage != null)
            {
                if (myPropertyFromStorage.Length > 0)
                {
                    int i;
                    if (int.TryParse(myPropertyFromStorage, out i))
                    {
                        LastOptionStart = i;
                    }
                    else
                    {
                        LastOptionStart = -1;
                    }
                }
                else
                {
                    LastOptionStart = -1;
                }

            }




        }

        /// <summary>
        /// Returns early when the value is unchanged, so storage is written only on a change.
        /// Memory is updated first, and a failed write is ignored, which leaves memory and storage
        /// holding different values.
        /// </summary>
        public async void SetLastOptionStart(int v)
        {
            if (LastOptionStart == v)
            {
                return;
            }

            LastOptionStart = v;


            try
            {

                await SecureStorage.SetAsync("LOSP", v.ToString());

            }
            catch (Exception e)
            {

            }
        }
        
        
        
        private int lastOptionAppointments = 0;
        public int LastOptionAppointments { get => lastOptionAppointments; set => lastOptionAppointments = value; }

        /// <summary>
        /// Same parsing rules as GetLastOptionStart, using the key "LOAP".
        /// </summary>
        public async void GetLastOptionAppointments()
        {

            var myPropertyFromStorage = await SecureStorage.GetAsync("LOAP");

            if (myPropertyFromStorage != null)
            {
                if (myPropertyFromStorage.Length > 0)
                {
                    int i;
                    if (int.TryParse(myPropertyFromStorage, out i))
                    {
                        LastOptionAppointments = i;
                    }
                    else
                    {
                        LastOptionAppointments = -1;
                    }
                }
                else
                {
                    LastOptionAppointments = -1;
                }

            }




        }

        /// <summary>
        /// Same skip-if-unchanged and ignore-failure rules as SetLastOptionStart, using the key
        /// "LOAP".
        /// </summary>
        public async void SetLastOptionAppointments(int v)
        {
            if (LastOptionAppointments == v)
            {
                return;
            }

            LastOptionAppointments = v;


            try
            {

                await SecureStorage.SetAsync("LOAP", v.ToString());

            }
            catch (Exception e)
            {

            }
        }
        
        
        
        private int lastOptionCalendar = 0;
        public int LastOptionCalendar { get => lastOptionCalendar; set => lastOptionCalendar = value; }

        /// <summary>
        /// Same parsing rules as GetLastOptionStart, using the key "LOCP".
        /// </summary>
        public async void GetLastOptionCalendar()
        {

            var myPropertyFromStorage = await SecureStorage.GetAsync("LOCP");

            if (myPropertyFromStorage != null)
            {
                if (myPropertyFromStorage.Length > 0)
                {
                    int i;
                    if (int.TryParse(myPropertyFromStorage, out i))
                    {
                        LastOptionCalendar = i;
                    }
                    else
                    {
                        LastOptionCalendar = -1;
                    }
                }
                else
                {
                    LastOptionCalendar = -1;
                }

            }




        }

        /// <summary>
        /// Same rules as SetLastOptionStart, using the key "LOCP". Because the value starts at 0,
        /// setting 0 before any read writes nothing.
        /// </summary>
        public async void SetLastOptionCalendar(int v)
        {
            if (LastOptionCalendar == v)
            {
                return;
            }

            LastOptionCalendar = v;


            try
            {

                await SecureStorage.SetAsync("LOCP", v.ToString());

            }
            catch (Exception e)
            {

            }
        }
        
        
        
        private int lastOptionNotification = 0;
        public int LastOptionNotification { get => lastOptionNotification; set => lastOptionNotification = value; }
        public string HouseNumberStartExtra { get; private set; }

        /// <summary>
        /// Same parsing rules as GetLastOptionStart, using the key "LONP".
        /// </summary>
        public async void GetLastOptionNotification()
        {

            var myPropertyFromStorage = await SecureStorage.GetAsync("LONP");

            if (myPropertyFromStorage != null)
            {
                if (myPropertyFromStorage.Length > 0)
                {
                    int i;
                    if (int.TryParse(myPropertyFromStorage, out i))
                    {
                        LastOptionNotification = i;
                    }
                    else
                    {
                        LastOptionNotification = -1;
                    }
                }
                else
                {
                    LastOptionNotification = -1;
                }

            }




        }

        /// <summary>
        /// Same rules as SetLastOptionStart, using the key "LONP".
        /// </summary>
        public async void SetLastOptionNotification(int v)
        {
            if (LastOptionNotification == v)
            {
                return;
            }

            LastOptionNotification = v;


            try
            {

                await SecureStorage.SetAsync("LONP", v.ToString());

            }
            catch (Exception e)
            {

            }
        }
        
        
        
    }
}
