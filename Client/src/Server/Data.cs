using System;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Data;

namespace Client.Server {
	[DebuggerStepThrough()]
	[DesignerCategory("code")]
	[GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
	[WebServiceBindingAttribute(Name="DataSoap", Namespace="http://tempuri.org/")]
	public partial class Data : SoapHttpClientProtocol {
		
        private SendOrPostCallback GetDataFromClientOperationCompleted;

        private SendOrPostCallback SFSWithoutSortOperationCompleted;

        private SendOrPostCallback BNLOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

		public Data() {
			this.Url = global::Client.Properties.Settings.Default.Client_Server_Data;
            if ((this.IsLocalFileSystemWebService(this.Url) == true))
            {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                this.useDefaultCredentialsSetExplicitly = true;
            }
		}
		
        public new string Url {
			get {
				return base.Url;
			}
			set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
							&& (this.useDefaultCredentialsSetExplicitly == false)) 
							&& (this.IsLocalFileSystemWebService(value) == false)))
                {
					base.UseDefaultCredentials = false;
				}
				base.Url = value;
			}
		}
		
		public new bool UseDefaultCredentials {
			get {
				return base.UseDefaultCredentials;
			}
			set {
				base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
			}
		}
		
		public event GetDataFromClientCompletedEventHandler GetDataFromClientCompleted;

        public event SFSWithoutSortCompletedEventHandler SFSWithoutSortCompleted;

        public event BNLCompletedEventHandler BNLCompleted;

        [SoapDocumentMethodAttribute("http://tempuri.org/GetDataFromClient", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public bool GetDataFromClient(string clientName, System.Data.DataSet dsFromClient) {
            object[] results = this.Invoke("GetDataFromClient", new object[] {
                        clientName,
                        dsFromClient});
			return ((bool)(results[0]));
		}
		
		public void GetDataFromClientAsync(string clientName, System.Data.DataSet dsFromClient) {
            this.GetDataFromClientAsync(clientName, dsFromClient, null);
		}

        public void GetDataFromClientAsync(string clientName, System.Data.DataSet dsFromClient, object userState) {
            if ((this.GetDataFromClientOperationCompleted == null)) {
                this.GetDataFromClientOperationCompleted = new SendOrPostCallback(this.OnGetDataFromClientOperationCompleted);
            }
            this.InvokeAsync("GetDataFromClient", new object[] {
                        clientName,
                        dsFromClient}, this.GetDataFromClientOperationCompleted, userState);
        }

        private void OnGetDataFromClientOperationCompleted(object arg) {
            if ((this.GetDataFromClientCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetDataFromClientCompleted(this, new GetDataFromClientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/SFSWithoutSort", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public System.Data.DataSet SFSWithoutSort(string clientName, string strProperties) {
            object[] results = this.Invoke("SFSWithoutSort", new object[] {
                        clientName,
                        strProperties});
			return ((System.Data.DataSet)(results[0]));
		}
		
		public void SFSWithoutSortAsync(string clientName, string strProperties) {
            this.SFSWithoutSortAsync(clientName, strProperties, null);
		}

        public void SFSWithoutSortAsync(string clientName, string strProperties, object userState) {
            if ((this.SFSWithoutSortOperationCompleted == null)) {
                this.SFSWithoutSortOperationCompleted = new SendOrPostCallback(this.OnSFSWithoutSortOperationCompleted);
            }
            this.InvokeAsync("SFSWithoutSort", new object[] {
                        clientName,
                        strProperties}, this.SFSWithoutSortOperationCompleted, userState);
        }

        private void OnSFSWithoutSortOperationCompleted(object arg) {
            if ((this.SFSWithoutSortCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.SFSWithoutSortCompleted(this, new SFSWithoutSortCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/BNL", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public System.Data.DataSet BNL(string clientName, System.Data.DataSet dsProperties) {
            object[] results = this.Invoke("BNL", new object[] {
                        clientName,
                        dsProperties});
			return ((System.Data.DataSet)(results[0]));
		}
		
		public void BNLAsync(string clientName, System.Data.DataSet dsProperties) {
            this.BNLAsync(clientName, dsProperties, null);
		}

        public void BNLAsync(string clientName, System.Data.DataSet dsProperties, object userState) {
            if ((this.BNLOperationCompleted == null)) {
                this.BNLOperationCompleted = new SendOrPostCallback(this.OnBNLOperationCompleted);
            }
            this.InvokeAsync("BNL", new object[] {
                        clientName,
                        dsProperties}, this.BNLOperationCompleted, userState);
        }

        private void OnBNLOperationCompleted(object arg) {
            if ((this.BNLCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.BNLCompleted(this, new BNLCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
	}

    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetDataFromClientCompletedEventHandler(object sender, GetDataFromClientCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void SFSWithoutSortCompletedEventHandler(object sender, SFSWithoutSortCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void BNLCompletedEventHandler(object sender, BNLCompletedEventArgs e);

    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public partial class GetDataFromClientCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetDataFromClientCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }

    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public partial class SFSWithoutSortCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal SFSWithoutSortCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public System.Data.DataSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Data.DataSet)(this.results[0]));
            }
        }
    }

    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public partial class BNLCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal BNLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public System.Data.DataSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Data.DataSet)(this.results[0]));
            }
        }
    }
}
