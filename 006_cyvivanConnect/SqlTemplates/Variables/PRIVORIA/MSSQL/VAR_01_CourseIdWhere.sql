k.InternetAktiv = 'J'
